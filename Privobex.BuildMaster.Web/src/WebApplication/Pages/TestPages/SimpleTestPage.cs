/*
 * A minimal test page at /test/simple that shows one fixed heading and targets the jq161 client
 * resource version.
 */
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

using Privobex.Web.PageFree;
using Privobex.Web.ClientResources;

using WebLib = Privobex.Web.Controls;
using Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.TestPages
{
    [CanonicalUrl("/test/simple")]
    internal sealed class SimpleTestPage : TestPageBase
    {
        public override ResourceVersion TargetClientResourceVersion
        {
            get { return PrivobexLibCR.Versions.jq161; }
        }

        public static string BuildUrl()
        {
            // The URL is derived from the page type by the shared base-page helper rather than
            // written out here.
            return CommonBuildMasterPageBase.BuildBaseUrl<SimpleTestPage>();
        }

        protected override void CreateChildControls()
        {
            // The page title is set here, while child controls are built, together with the
            // heading added below.
            Title = "Simple Test Page";

            this.MainContent.Add(new PageHeading
            {
                 Title = "Hello Dears",
                 Description = "I am of the test."
            });
        }
    }
}
