/*
 * Shows a test page with a heading and one AjaxBlock. The block's callback waits 500 ms and then
 * writes a short text ending in the current tick count. Because each response carries the tick
 * count, successive refreshes can be told apart on screen.
 */
using System;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Web.ClientResources;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    [CanonicalUrl("/test/ajax-block")]
    [PageTitle("AjaxBlock Test")]
    internal sealed class AjaxBlockTestPage : TestPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl() => BuildBaseUrl<AjaxBlockTestPage>();

        protected override void CreateChildControls()
        {
            MainContent.Add(
                new PageHeading
                {
                    Title = this.Title
                },
                new AjaxBlock(
                    ctx =>
                    {
                        // Simulates a slow response so the block's loading behaviour can be
                        // observed.
                        Thread.Sleep(500);
                        ctx.Response.Write("H dars" +DateTime.Now.Ticks);
                    })
                {
                    // Makes the block fetch its content again on this interval.
                    RefreshInterval = 1000
                }
            );
        }
    }
}
