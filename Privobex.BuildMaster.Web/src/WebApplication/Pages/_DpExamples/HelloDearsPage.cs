/*
 * Minimal example page whose data model holds one string, Hello, set to "Dears" as the initial
 * data. It overrides nothing else, so its content comes from the inherited base page.
 */
using System.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.Web.PageFree;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.SimpleHtml.ClickBehavior;
using Privobex.Web.DP;

namespace Privobex.BuildMaster.Web.WebApplication.Pages._DpExamples
{
    [PageTitle("Hello, Dears")]
    [CanonicalUrl("/dp/hello")]
    internal sealed class HelloDearsPage : ApplicationDpPageBase<HelloDearsPage.Model>
    {
        public sealed class Model
        {
            public string Hello { get; set; }
        }

        public override Model CreateInitialData()
        {
            return new Model() { Hello = "Dears" };
        }
    }
}
