/*
 * Shows a test page with six ModalHyperLinks that all open the simple modal test page, each link
 * setting a different option. A paragraph showing the tick count at creation time is shared
 * between parts of the page. One link names it as UpdateOnClose, and PartialRender renders only
 * that paragraph. A change in the ticks after a modal closes therefore shows which links caused
 * the page or the paragraph to be produced again.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Extensions;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web;
using Privobex.Web.PageFree;
using Privobex.Web.ClientResources;
using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    [CanonicalUrl("/test/modalhyperlink")]
    internal sealed class ModalHyperLinkTestPage : TestPageBase
    {
        /// <summary>
        /// Created in CreateChildControls and read in PartialRender, so it must exist before
        /// PartialRender runs.
        /// </summary>
        private P ctlTicks;

        public override Privobex.Web.ClientResources.ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl() => BuildBaseUrl<ModalHyperLinkTestPage>();

        protected override void CreateChildControls()
        {
            // Puts each link on its own line with spacing.
            this.HeadContent.Add(new StyleBlock(".main-content a { display: block; margin: 10px; }"));

            // The tick value is fixed when the control is created, so each fresh render shows a
            // new number.
            this.ctlTicks = new P("Ticks: " + DateTime.Now.Ticks) { ID = "ctlTicks" };

            this.MainContent.Add(
                new PageHeading
                {
                    Title = "ModalHyperLink Test Page",
                },
                this.ctlTicks,
                new ModalHyperLink
                {
                    Text = "Default Options",
                    NavigateUrl = SimpleTestModalPage.BuildUrl()
                },
                new ModalHyperLink
                {
                    Text = "RefreshOnClose = true",
                    NavigateUrl = SimpleTestModalPage.BuildUrl(),
                    RefreshOnClose = true
                },
                new ModalHyperLink
                {
                    Text = "UpdateOnClose = this.ctlTicks",
                    NavigateUrl = SimpleTestModalPage.BuildUrl(),
                    UpdateOnClose = this.ctlTicks
                },
                new ModalHyperLink
                {
                    Text = "RedirectToOnClose = " + SimpleTestPage.BuildUrl(),
                    NavigateUrl = SimpleTestModalPage.BuildUrl(),
                    RedirectToOnClose = SimpleTestPage.BuildUrl()
                },
                new ModalHyperLink
                {
                    Text = "ModalHeight = 200, ModalWidth = 300",
                    NavigateUrl = SimpleTestModalPage.BuildUrl(),
                    ModalHeight = 200,
                    ModalWidth = 300
                },
                new ModalHyperLink
                {
                    Text = "Resizable=true",
                    NavigateUrl = SimpleTestModalPage.BuildUrl(),
                    Resizable = true
                }
            );
        }
        /// <summary>
        /// Ignores data and writes only the ticks paragraph.
        /// </summary>
        protected override void PartialRender(HtmlTextWriter writer, string data)
        {
            this.ctlTicks.RenderControl(writer);
        }
    }
}
