/*
 * Builds a modal list of event listener types for pipelines. It checks once whether the user may
 * manage everything and collects the workflow-only event codes once. The pick list then evaluates
 * a query over the loaded listener components: it keeps the types the user may see that support at
 * least one of those codes and sorts them by name. Each entry links to the create-or-edit page for
 * its component type.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Events;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.EventListeners;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines
{
    [CanonicalUrl("/pipelines/create-event")]
    [PageTitle("Select Event Listener")]
    [ModalPage(Width = 750, Height = 600)]
    [Privobex.Documentation.Tag("event-listeners")]
    internal sealed class SelectEventListenerPage : BuildMasterPage
    {
        public static string BuildUrl(int pipelineId, string stageName)
        {
            return BuildBaseUrl<SelectEventListenerPage>(Arg("PipelineId", pipelineId), Arg("StageName", stageName));
        }

        [QueryStringArgument]
        public int PipelineId { get; set; }
        [QueryStringArgument]
        public string StageName { get; set; }

        protected override void CreateChildControls()
        {
            // This is read once per render. Users with manage-all rights see every listener type.
            // Others see only those whose properties attribute exists and sets
            // RequiresManageAllPrivileges to false.
            var auth = Privobex.BuildMaster.Web.Security.WebUserContext.CanPerformTask(BuildMasterSecuredTask.Global_ManageAll);

            // The codes go into a list so the query can reuse them for each component instead of
            // recomputing the event set.
            var pipelineEventCodes = BuildMasterEvent.GetWorkflowOnlyBuildMasterEvents().Select(e => e.EventCode).ToList();

            // A listener type stays only if its supported event set shares a code with the
            // pipeline list. For example, a type that supports {A, B} is kept when the pipeline
            // codes are [B, C], and dropped when they are [C]. If nothing matches, the list is
            // empty.
            this.MainContent.Add(
                new ItemPickList<ExtensionComponent>
                {
                    ItemCollectionSource = 
                        from c in ExtensionsManager.GetComponentsByBaseClass<EventListenerBase>().Where(c => auth || c.ComponentType.GetCustomAttribute<EventListenerPropertiesAttribute>()?.RequiresManageAllPrivileges == false)
                        let types = EventListenerBase.GetEventTypesSupported(c.ComponentType).ToHashSet()
                        where types.Intersect(pipelineEventCodes).Any()
                        orderby c.Name
                        select c,
                    GetItemTitle = c => c.Name,
                    GetItemDescription = c => c.Description,
                    GetItemNavigateUrl = c => CreateOrEditEventListenerPage.BuildUrl(c.ComponentType),
                    NavigateParent = false
                },
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
