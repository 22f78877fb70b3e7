/*
 * Hosts a BuildStatusPicker as the only content of a modal page for Manage_GlobalAdministration
 * holders; the "Change Release Package Status" link on the administrative edits page opens it.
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
    [CanonicalUrl("/administration/edit/change-build-status")]
    [ModalPage]
    [PageTitle("Change Build Status")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class ChangeBuildStatusPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            // No Arg values are passed here, unlike the execution page's BuildUrl, so the link
            // names only this page.
            return BuildBaseUrl<ChangeBuildStatusPage>();
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new BuildStatusPicker());
        }
    }
}
