/*
 * Shows a test page that adds 1000 small delete-confirmation buttons, each with a numbered modal
 * title. It also includes a client resource during pre-render so that the buttons' modal script is
 * present.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    [CanonicalUrl("/test/timeline")]
    internal sealed class TimelineTestPage : TestPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl() => BuildBaseUrl<TimelineTestPage>();

        protected override void CreateChildControls()
        {
            // Produces titles numbered #0 through #999.
            for (int i = 0; i < 1000; i++)
            {
                this.MainContent.Add(
                    new SmallDeleteConfirmationButton
                    {
                        ButtonText = "Delete Jalvoria",
                        ModalTitle = "Hello Sirs I am Modal Title #" + i,
                        WarningText = "Are you sure you want to continue selling scotch?"
                    }
                );
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Added after the base pre-render step, on every request for this page.
            this.IncludeClientResource(ControlResources.inedobm_modalize);
        }
    }

}
