/*
 * Lets a user pick which variable type to create in a modal and forwards the choice to the
 * variable editor. The scope code and application id the page was opened with come from the query
 * string, are exposed as properties, and are copied unchanged into each item's link.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Documentation;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [Tag("variables")]
    [ModalPage]
    [PageTitle("Create New Template Variable")]
    [CanonicalUrl("/administration/variables/create")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminVariables)]
    internal sealed class CreateVariablePage : BuildMasterPage, IScopedByApplication
    {
        public static string BuildUrl(string variableScopeCode, int applicationId)
        {
            return BuildMasterPage.BuildBaseUrl<CreateVariablePage>(
                Arg("VariableScopeCode", variableScopeCode),
                Arg("ApplicationId", applicationId)
            );
        }

        [QueryStringArgument]
        public string VariableScopeCode { get; set; }
        [QueryStringArgument]
        public int ApplicationId { get; set; }

        /// <summary>
        /// Satisfies the application-scoped interface by returning the int id as a nullable value,
        /// so it never returns null here, even when the id is zero.
        /// </summary>
        int? IScopedByApplication.ApplicationId { get { return this.ApplicationId; } }

        protected override void CreateChildControls()
        {
            // Variable types come from the loaded extension components that derive from the
            // variable base class, sorted by name; each link carries the component type, so the
            // editor opens in create mode.
            this.MainContent.Add(
                new PageHeading { Description = "Select the type of variable you would like to add." },
                new ItemPickList<ExtensionComponent>
                {
                    GetItemTitle = v => v.Name,
                    GetItemDescription = v => v.Description,
                    GetItemNavigateUrl = v => EditVariablePage.BuildUrl(this.VariableScopeCode, this.ApplicationId, v.ComponentType),
                    ItemCollectionSource = ExtensionsManager.GetComponentsByBaseClass<VariableBase>()
                        .OrderBy(c => c.Name)
                },
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
