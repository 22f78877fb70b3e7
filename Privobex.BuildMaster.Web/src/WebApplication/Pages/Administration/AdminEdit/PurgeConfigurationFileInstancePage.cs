/*
 * Hosts a PurgeConfigurationFileInstancePicker as the sole content of a modal page limited to
 * Manage_GlobalAdministration holders, opened from the "Purge Configuration File Instance" link.
 */
using System.Web.UI;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.AdminEdit;
using Privobex.Documentation;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AdminEdit
{
    [CanonicalUrl("/administration/edit/purge-configuration-file-instance")]
    [ModalPage]
    [PageTitle("Purge Configuration File Instance")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class PurgeConfigurationFileInstancePage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            // No Arg values are passed to BuildBaseUrl, so the link does not name a file or
            // instance. The page adds only the picker below.
            return BuildBaseUrl<PurgeConfigurationFileInstancePage>();
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new PurgeConfigurationFileInstancePicker());
        }
    }
}
