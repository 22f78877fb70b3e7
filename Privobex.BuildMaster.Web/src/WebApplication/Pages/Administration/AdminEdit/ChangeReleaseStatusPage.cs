/*
 * Hosts a ReleaseStatusPicker as the sole content of a modal page limited to
 * Manage_GlobalAdministration holders, opened from the "Change Release Status" link.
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
    [CanonicalUrl("/administration/edit/change-release-status")]
    [ModalPage]
    [PageTitle("Change Release Status")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class ChangeReleaseStatusPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<ChangeReleaseStatusPage>();
        }

        protected override void CreateChildControls()
        {
            // This picker is the only control the page adds. Any choice of release and status
            // happens inside ReleaseStatusPicker, not in this class.
            this.MainContent.Add(new ReleaseStatusPicker());
        }
    }
}
