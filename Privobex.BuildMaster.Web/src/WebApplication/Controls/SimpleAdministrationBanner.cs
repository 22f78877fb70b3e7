/*
 * Builds an administration page banner. Its first section holds a breadcrumb back to the
 * Administration overview and the title, and the caller's sections follow in the order given. The
 * wrapper writes no tag of its own, only its children.
 */
using System;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class SimpleAdministrationBanner : Element
    {
        public SimpleAdministrationBanner(string bannerTitle, params BannerSection[] sections)
            : base("uninclused")
        {
            // A params call with no sections passes an empty array, which is allowed; only an
            // explicit null is rejected.
            if (sections == null)
                throw new ArgumentNullException("sections");

            this.Banner = new Banner(
                new BannerSection(
                    new Breadcrumb { { "Administration", AdministrationOverviewPage.BuildUrl() }},
                    new H1(bannerTitle)
                )
            );

            foreach (var s in sections)
                this.Banner.Controls.Add(s);

            this.Controls.Add(this.Banner);
        }

        public Banner Banner { get; }

        public override void WriteHtml(Privobex.Web.SlimHtmlTextWriter writer) => this.WriteInnerHtml(writer);
        protected override void Render(System.Web.UI.HtmlTextWriter writer) => this.RenderChildren(writer);
    }
}
