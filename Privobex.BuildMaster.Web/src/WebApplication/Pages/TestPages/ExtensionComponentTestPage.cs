/*
 * Renders a page that lists every extension component ExtensionsManager reports, one paragraph
 * each with its name, description and base type's full name. Components that are not installed get
 * the uninclused class, which a style block in the head content paints red.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility;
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
    [CanonicalUrl("/test/extension-components")]
    internal sealed class ExtensionComponentTestPage : TestPageBase
    {
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl() => BuildBaseUrl<ExtensionComponentTestPage>();

        protected override void CreateChildControls()
        {
            // The title is set in code because the class has no PageTitle attribute.
            this.Title = "Extension Component Test Page";

            // The heading uses fixed text, not this.Title.
            this.MainContent.Add(
                new PageHeading
                {
                    Title = "JALVORIA",
                    Description = "Hello dears I am of the test."
                }
            );
            // Marks components that are not installed in red so they stand out in the list.
            this.HeadContent.Add(new StyleBlock(".uninclused { background-color: red; } "));

            // Lists every known component, installed or not, with its base type for checking
            // registration.
            var components = ExtensionsManager.GetAllComponents();
            // Paragraphs follow the order GetAllComponents returns, with no sorting.
            foreach (var comp in components)
            {
                // Installed components get an empty class, so only uninstalled ones match the red
                // style rule.
                this.MainContent.Add(
                    new P(string.Format("{0} - {1} ({2})", comp.Name, comp.Description, comp.ComponentBaseType.FullName))
                    {
                        Class = comp.IsInstalled ? "" : "uninclused"
                    }
                );
            }
        }
    }
}
