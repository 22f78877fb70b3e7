/*
 * Hosts an ExecutionStatusPicker as the sole content of a modal page limited to
 * Manage_GlobalAdministration holders, opened from the "Change Execution Status" link.
 */
using System.Web.UI;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.AdminEdit;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdminEdit
{
    [CanonicalUrl("/administration/edit/change-execution-status")]
    [ModalPage]
    [PageTitle("Change Execution Status")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class ChangeExecutionStatusPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<ChangeExecutionStatusPage>();
        }

        protected override void CreateChildControls()
        {
            // Everything the modal shows comes from this one picker. The page adds no other
            // controls or handlers, so changes in behaviour belong in ExecutionStatusPicker.
            this.MainContent.Add(new ExecutionStatusPicker());
        }
    }
}
