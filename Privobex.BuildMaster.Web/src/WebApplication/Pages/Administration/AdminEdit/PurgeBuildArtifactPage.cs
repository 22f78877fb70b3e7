/*
 * Hosts a PurgeBuildArtifactPicker as the sole content of a modal page limited to
 * Manage_GlobalAdministration holders, opened from the "Purge Artifact" link.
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
    [CanonicalUrl("/administration/edit/purge-build-artifact")]
    [ModalPage]
    [PageTitle("Purge Build Artifact")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class PurgeBuildArtifactPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            // The URL comes from BuildBaseUrl with no Arg values, so it identifies only this page
            // and no artifact.
            return BuildBaseUrl<PurgeBuildArtifactPage>();
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new PurgeBuildArtifactPicker());
        }
    }
}
