/*
 * Hosts a PromotionStatusPicker as the sole content of a modal page limited to
 * Manage_GlobalAdministration holders, opened from the "Change Promotion Status" link.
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
    [CanonicalUrl("/administration/edit/change-promotion-status")]
    [ModalPage]
    [PageTitle("Change Promotion Status")]
    [SecuredTaskRequired(SecuredTask.Manage_GlobalAdministration)]
    [Tag("configuration")]
    internal sealed class ChangePromotionStatusPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            // BuildBaseUrl gets no Arg values here, so the link carries no promotion to preselect.
            // The page adds nothing beyond the picker.
            return BuildBaseUrl<ChangePromotionStatusPage>();
        }

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new PromotionStatusPicker());
        }
    }
}
