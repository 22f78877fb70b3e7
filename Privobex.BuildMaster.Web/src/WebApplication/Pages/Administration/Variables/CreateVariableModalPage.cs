/*
 * Shows a modal pick list of the variable types that the extensions manager finds through
 * VariablePropertiesAttribute. Picking one navigates to EditVariableModalPage with this page's
 * scope code and optional application ID, plus the chosen type's ComponentType. The page keeps no
 * state of its own: both query arguments are passed through unchanged, and the only other control
 * closes the modal.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Variables
{
    [SecuredTaskRequired(SecuredTask.ManageVariablesAndRoles)]
    [CanonicalUrl("/administration/variables/create")]
    [ModalPage]
    [Tag("variables")]
    internal sealed class CreateVariableModalPage : CanonicalPageBase
    {
        public CreateVariableModalPage()
        {
            this.Title = "Create New Variable";
        }

        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        /// <summary>
        /// ApplicationId may be null, which matches the optional query argument below.
        /// </summary>
        public static string BuildUrl(string variableScopeCode, int? applicationId)
        {
            return BuildBaseUrl<CreateVariableModalPage>(
                Arg("VariableScopeCode", variableScopeCode),
                Arg("ApplicationId", applicationId)
            );
        }

        [QueryStringArgument]
        public string VariableScopeCode { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            // Each item's link is built from the current query arguments, so the edit page opens
            // in the same scope and application that this page was given.
            this.MainContent.Add(
                new PageHeading
                {
                    Description = "Select the type of variable you would like to add."
                },
                new ItemPickList<ExtensionComponent<VariablePropertiesAttribute>>
                {
                    GetItemTitle = v => v.Name,
                    GetItemDescription = v => v.Description,
                    GetItemNavigateUrl = v => EditVariableModalPage.BuildUrl(this.VariableScopeCode, this.ApplicationId, v.ComponentType),
                    ItemCollectionSource = ExtensionsManager.GetComponentsByProperties<VariablePropertiesAttribute>()
                },
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
