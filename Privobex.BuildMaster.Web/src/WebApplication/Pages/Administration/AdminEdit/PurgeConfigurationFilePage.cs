/*
 * Hosts a PurgeConfigurationFilePicker as the sole content of a modal page limited to
 * Manage_GlobalAdministration holders, opened from the "Purge Configuration File" link.
 */
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.AdminEdit;
using Privobex.Documentation;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdminEdit
{
    [CanonicalUrl("/administration/edit/purge-configuration-file")]
    [ModalPage]
    [PageTitle("Purge Configuration File")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class PurgeConfigurationFilePage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<PurgeConfigurationFilePage>();
        }

        protected override void CreateChildControls()
        {
            // This one picker is all the page renders. The page adds no handlers of its own, so
            // behaviour changes belong in PurgeConfigurationFilePicker.
            this.MainContent.Add(new PurgeConfigurationFilePicker());
        }
    }
}
