/*
 * Builds the reference overview page. It shows a banner, then the reference tabs with Overview
 * selected, then a section linking to the generated operations, functions and API pages, and
 * finally a section of image links to online documentation. All of this content is added to
 * MainContent in one call from CreateChildControls, and the external links open in a new browser
 * window.
 */
using Privobex.BuildMaster.Web.WebApplication.Pages.Reference.Functions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Reference.Operations;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Common;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Reference
{
    [CanonicalUrl("/reference")]
    [PageTitle("Reference Overview")]
    internal sealed class ReferenceOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// ReferenceTabs and ReferenceBanner's breadcrumb use this method to link back to the
        /// overview.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ReferenceOverviewPage>();

        protected override void CreateChildControls()
        {
            // The version shown in the text is the version of the assembly that contains this
            // page, cut to three parts by ToString(3), so major.minor.build.revision is shown as
            // major.minor.build. The tabs are created with Overview selected so that the current
            // page is highlighted.
            MainContent.Add(
                new Banner(Title),
                new ContentContainer(
                    new ReferenceTabs(ReferenceTabs.SelectedTab.Overview),
                    new TitledContainer("Built-in Documentation",
                        new P("The links on the tabs above are automatically generated from components based on your current version (v", typeof(ReferenceOverviewPage).Assembly.GetName().Version.ToString(3), ") of BuildMaster and the extensions you have installed."),
                        new Ul(
                            new Li(
                                new A(OperationsListingPage.BuildUrl(), "Operations"),
                                " are used in deployment plans to perform all sorts of tasks"
                            ),
                            new Li(
                                new A(FunctionsListingPage.BuildUrl(), "Functions"),
                                " are also used in deployment plans to control and provide information about the execution context"
                            ),
                            new Li(
                                new A(ApiReferencePage.BuildUrl(), "API"),
                                " are the ",
                                new A("http://docs.example/support/documentation/buildmaster/reference/api?utm_source=buildmaster&utm_medium=referenceoverview&utm_campaign=bminternal5#native", "Native API") { Target = "_blank" },
                                " methods, callable through JSON, SQL, or SOAP"
                            )
                        )
                    ),
                    new TitledContainer("Online Documentation",
                        new P("We also have some fairly extensive documentation available online that covers the concepts at a more broad level."),
                        new Div(
                            DocLink("/support/documentation/buildmaster/core-concepts/release", "Releases", "releases-bm-icon.png"),
                            DocLink("/support/documentation/buildmaster/core-concepts/deployment-plans", "Deployment Plans", "plans-bm-icon.png"),
                            DocLink("/support/documentation/buildmaster/core-concepts/pipelines", "Pipelines", "pipelines-bm-icon.png"),
                            DocLink("/support/documentation/buildmaster/core-concepts/environments", "Environments", "env-bm-icon.png")
                        ) { Class = "image-container" },
                        new P("See the rest at ", new A("http://docs.example/support/documentation/buildmaster?utm_source=buildmaster&utm_medium=referenceoverview&utm_campaign=bminternal5", "docs.example/support/documentation/buildmaster") { Target = "_blank" }, ".")
                    )
                )
            );
        }
        /// <summary>
        /// Builds one image link to an online documentation page. relativeDocUrl is placed between
        /// a fixed host and a fixed query string, so it must be a path starting with "/"; a path
        /// carrying its own query string would end up with two "?" separators. relativeImgUrl is a
        /// file name under the layout images folder.
        /// </summary>
        private static Div DocLink(string relativeDocUrl, string title, string relativeImgUrl)
        {
            return new Div(
                new A(
                    new Img("/resources/images/layout/" + relativeImgUrl),
                    new Span(title)
                )
                {
                    Href = "http://docs.example" + relativeDocUrl + "?utm_source=buildmaster&utm_medium=referenceoverview&utm_campaign=bminternal5",
                    Target = "_blank"
                }
            );
        }
    }
}
