/*
 * Hosts a PurgeReleasePicker as the sole content of a modal page limited to
 * Manage_GlobalAdministration holders, opened from the "Purge Release" link.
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
    [CanonicalUrl("/administration/edit/purge-release")]
    [ModalPage]
    [PageTitle("Purge Release")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class PurgeReleasePage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            // BuildBaseUrl gets no Arg values here, so the link names no release. The selection is
            // left to the picker this page adds.
            return BuildBaseUrl<PurgeReleasePage>();
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new PurgeReleasePicker());
        }
    }
}
