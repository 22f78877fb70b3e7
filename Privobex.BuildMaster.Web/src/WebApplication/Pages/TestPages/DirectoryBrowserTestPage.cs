/*
 * Renders a page holding a heading with the page title and a single DirectoryBrowser set to list
 * users from directory provider 2, with fixed default text.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Extensions;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    [CanonicalUrl("/test/user-browser")]
    [PageTitle("DirectoryBrowserTestPage Test")]
    internal sealed class DirectoryBrowserTestPage : TestPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        /// <summary>
        /// The URL needs no arguments because the page reads no query-string values.
        /// </summary>
        public static string BuildUrl() => BuildBaseUrl<DirectoryBrowserTestPage>();

        protected override void CreateChildControls()
        {
            MainContent.Add(
                new PageHeading
                {
                    Title = this.Title
                },
                new DirectoryBrowser
                {
                    DisplayMode = DirectoryBrowser.DisplayModes.Users,
                    DirectoryProviderId = 2,
                    DefaultText = "hell dars"
                }
            );
        }
    }
}
