/*
 * Shows a minimal modal page with only a heading. The ModalHyperLink test page opens it for each
 * of its link options.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    [CanonicalUrl("/test/simple-modal")]
    [ModalPage]
    internal sealed class SimpleTestModalPage : TestPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl() => BuildBaseUrl<SimpleTestModalPage>();

        protected override void CreateChildControls()
        {
            // Sets the page title; the heading below shows its own separate text.
            this.Title = "Simple Modal Test Page";

            this.MainContent.Add(
                new PageHeading
                {
                    Title = "Hello Dears",
                    Description = "I am a modal of the test.",
                }
            );
        }
    }
}
