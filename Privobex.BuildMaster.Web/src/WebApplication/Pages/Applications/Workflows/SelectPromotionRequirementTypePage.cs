/*
 * Shows a modal page listing every installed or available promotion requirement component, sorted
 * by name, for the user to pick one. An entry that is not installed links to the extension install
 * page. An installed entry links to the editor for that requirement type, scoped to this page's
 * application, workflow and environment. A warning box appears above the list whenever the license
 * does not grant promotion requirements. EnvironmentId is read from the query string and also
 * exposed through IScopedByEnvironment.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Agents;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Administration.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ExtensionComponent = Privobex.Extensibility.ExtensionComponent;
using InfoBox = Privobex.Web.Controls.InfoBox;
using InstallExtensionsPage = Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Workflows
{
    [PageTitle("Add Promotion Requirement")]
    [ModalPage]
    [ApplicationCanonicalUrl("/workflows/create-new-promotion-requirement")]
    [Tag("workflows")]
    [ApplicationAlternateUrl("/Workflows/CreateNewPromotionRequirement.aspx")]
    [SecuredTaskRequired(SecuredTask.ManageWorkflows)]
    internal class SelectPromotionRequirementTypePage : WorkflowPageBase, IScopedByEnvironment
    {
        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion => Privobex.Web.ClientResources.PrivobexLibCR.Versions.jq161;

        [QueryStringArgument]
        public int EnvironmentId { get; set; }

        /// <summary>
        /// The interface allows null, but this page always returns its query-string value.
        /// </summary>
        int? IScopedByEnvironment.EnvironmentId
        {
            get { return this.EnvironmentId; }
        }

        /// <summary>
        /// Create the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The license flag is nullable, so the warning shows when it is false or null and
            // hides only when it is true. The list is still shown in both cases.
            this.MainContent.Add(
                new InfoBox(
                    InfoBox.InfoBoxTypes.ImportantMessage,
                    new Privobex.Web.Controls.SimpleHtml.P("The current license does not permit promotion requirements.")
                )
                {
                    Visible = LicensingInformation.Instance.PromotionRequirements != true
                },
                new ItemPickList<ExtensionComponent>
                {
                    ItemCollectionSource = ExtensionsManager.GetComponentsByBaseClass<Privobex.BuildMaster.Extensibility.PromotionRequirements.PromotionRequirementBase>().OrderBy(p => p.Name),
                    GetItemTitle = p => p.Name,
                    GetItemDescription = p => p.Description,
                    GetItemNavigateUrl = p => this.GetNavigateUrl(p)
                },
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
        /// <summary>
        /// Chooses each list entry's link from the component's installed state.
        /// </summary>
        private string GetNavigateUrl(ExtensionComponent component)
        {
            if (!component.IsInstalled)
            {
                // The install page that is built takes no return URL; after installing, the
                // user picks the requirement type again.
                return InstallExtensionsPage.BuildUrl(component.ExtensionName);
            }
            else
            {
                // Carries the page's application, workflow and environment ids, plus the chosen
                // component type, to the editor.
                return EditPromotionRequirementModalPage.BuildUrl(this.ApplicationId, this.WorkflowId, this.EnvironmentId, component.ComponentType);
            }
        }
        public static string BuildUrl(int applicationId, int workflowId, int environmentId)
        {
            // The argument names WorkflowId and EnvironmentId are what this page reads back from
            // its own query string.
            return BuildBaseUrl<SelectPromotionRequirementTypePage>(applicationId, Arg("WorkflowId", workflowId), Arg("EnvironmentId", environmentId));
        }
    }
}
