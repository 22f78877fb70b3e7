/*
 * Renders a reference-page banner. Its first section holds a breadcrumb back to the reference
 * overview and the page title, and any extra sections passed in follow it. Both rendering paths
 * write only the element's children, so the element adds no markup of its own around the banner.
 */
using System;
using System.Web.UI;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.SimpleHtml.Interfaces;

using Breadcrumb = Privobex.BuildMaster.Web.WebApplication.Controls.Breadcrumb;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Reference
{
    internal sealed class ReferenceBanner : Element
    {
        public ReferenceBanner(string bannerTitle, params BannerSection[] sections)
            : base("uninclused")
        {
            // A null sections array is rejected, while an empty one yields just the title section.
            if (sections == null)
                throw new ArgumentNullException(nameof(sections));

            this.Banner = new Banner(
                new BannerSection(
                    new Breadcrumb
                    {
                        {
                            "Reference",
                            ReferenceOverviewPage.BuildUrl()
                        }
                    },
                    new H1(bannerTitle)
                )
            );
            // Extra sections are appended after the title section, in the order they are given.
            foreach (var section in sections)
                this.Banner.Controls.Add(section);

            this.Controls.Add(this.Banner);
        }
        public Banner Banner { get; }
        public override void WriteHtml(Privobex.Web.SlimHtmlTextWriter writer)
        {
            this.WriteInnerHtml(writer);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderChildren(writer);
        }
    }

}
