/*
 * Hosts an UploadBuildArtifactPicker in a modal page opened from the "Upload Artifact" link. It is
 * the one edit page that requires Administer rather than Manage_GlobalAdministration.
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
    [CanonicalUrl("/administration/edit/select-build")]
    [ModalPage]
    [PageTitle("Select Build")]
    [SecuredTaskRequired(SecuredTask.Administer)]
    [Tag("configuration")]
    internal sealed class SelectBuildPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<SelectBuildPage>();
        }

        protected override void CreateChildControls()
        {
            // The page's title and name speak of selecting a build, but the control it adds is the
            // upload artifact picker. That picker is the only content.
            this.MainContent.Add(new UploadBuildArtifactPicker());
        }
    }
}
