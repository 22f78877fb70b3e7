/*
 * Hosts a PurgeBuildPicker as the sole content of a modal page for Manage_GlobalAdministration
 * holders; the "Purge Release Package" link opens it.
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
    [CanonicalUrl("/administration/edit/purge-build")]
    [ModalPage]
    [PageTitle("Purge Build")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class PurgeBuildPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<PurgeBuildPage>();
        }

        protected override void CreateChildControls()
        {
            // The picker is this page's only control. The page itself adds no handlers, so the
            // purge behaviour sits in PurgeBuildPicker.
            this.MainContent.Add(new PurgeBuildPicker());
        }
    }
}
