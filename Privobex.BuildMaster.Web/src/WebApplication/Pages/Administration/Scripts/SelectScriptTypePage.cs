/*
 * Shows a modal pick list of the script type components and links each one to the script editor
 * with a type code. The list comes from the extension manager by base class, so it follows
 * whatever components are loaded, and a close button dismisses the modal.
 */
using System;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Extensibility.Scripting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Extensibility;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Documentation;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts
{
    [Tag("script-repository")]
    [ModalPage]
    [PageTitle("Select Script Type")]
    [CanonicalUrl("/administration/legacy-scripts/select-type")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminManageScripts)]
    internal sealed class SelectScriptTypePage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<SelectScriptTypePage>();
        }

        protected override void CreateChildControls()
        {
            // Only the shell script type maps to "sh"; every other component, whatever its type,
            // gets "powershell", so any further script type would open the editor as PowerShell.
            this.MainContent.Add(
                new ItemPickList<ExtensionComponent>
                {
                    ItemCollectionSource = ExtensionsManager.GetComponentsByBaseClass<ScriptTypeBase>(),
                    GetItemTitle = i => i.Name,
                    GetItemDescription = i => i.Description,
                    GetItemNavigateUrl = i => CreateOrUpdateScriptPage.BuildUrl(i.ComponentType == typeof(Privobex.BuildMaster.Extensibility.ScriptTypes.ShellScriptType) ? "sh" : "powershell")
                },
                new ActionButtonContainer(
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
