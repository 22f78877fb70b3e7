/*
 * Holds a page banner made of a breadcrumb trail and an H1 heading inside a first banner section,
 * with any extra sections appended after it. Each Add call sends text that has a link to the
 * breadcrumb and text without a link to the heading. The execution constructors therefore build a
 * trail of links and end with one unlinked entry that becomes the title. Like
 * ApplicationNavigationBanner, it writes only its children and implements IEnumerable so Add works
 * in collection initializers.
 */
using System.Collections;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class BreadcrumbBanner : Element, IEnumerable
    {
        public BreadcrumbBanner()
            : base("uninclused")
        {
            this.Heading = new H1();
            this.Breadcrumb = new Breadcrumb();
            // The breadcrumb and heading share the first section, so they render ahead of any
            // sections passed to the params constructor.
            this.Banner = new Banner(new BannerSection(this.Breadcrumb, this.Heading));

            this.Controls.Add(this.Banner);
        }
        public BreadcrumbBanner(params BannerSection[] sections)
            : this()
        {
            this.Banner.Controls.Add(sections);
        }
        public BreadcrumbBanner(PipelineStageTargetExecutions_Extended exec) : this()
        {
            // The application crumb is skipped when the execution has no application, but the
            // release and build crumbs are still added.
            if (exec.Application_Id != null)
                this.Add(exec.Application_Name, ApplicationOverviewPage.BuildUrl(exec.Application_Id));

            if (exec.Release_Id != null)
                this.Add("Release " + exec.Release_Name, ReleaseOverviewPage.BuildUrl(exec.Application_Id, exec.Release_Id.Value));

            this.Add("Build " + exec.Build_Number, BuildOverviewPage.BuildUrl(exec));
            // With no href, the ISO 8601 creation time becomes the heading rather than a crumb.
            this.Add(WUtil.FormatUtcDateTime(exec.CreatedOn_Date, DateTimeFormat.ISO8601));
        }
        public BreadcrumbBanner(DatabaseChangeScriptExecutions_Extended exec) : this()
        {
            this.Add(exec.Application_Name, ApplicationOverviewPage.BuildUrl(exec.Application_Id));
            this.Add("Change Scripts", ChangeScriptsOverviewPage.BuildUrl(exec.Application_Id));
            // After the application and Change Scripts crumbs, the heading ends up as, for
            // example, "Execution #42".
            this.Add("Execution #" + exec.Execution_Id);
        }
        public BreadcrumbBanner(ManualExecutions_Extended exec) : this()
        {
            this.Add("Administration", AdministrationOverviewPage.BuildUrl());
            this.Add("Executions", ExecutionsOverviewPage.BuildUrl(null));
            this.Add(exec.ExecutionType_Name);
        }

        /// <summary>
        /// A null or empty href puts the text in the heading, replacing any earlier heading text,
        /// so among several unlinked calls the last one wins.
        /// </summary>
        public void Add(string text, string href)
        {
            if (string.IsNullOrEmpty(href))
            {
                this.Heading.InnerText = text;
            }
            else
            {
                this.Breadcrumb.Add(text, href);
            }
        }
        public void Add(string text)
        {
            this.Add(text, null);
        }

        public Banner Banner { get; }
        public Breadcrumb Breadcrumb { get; }
        public H1 Heading { get; }

        /// <summary>
        /// Writes only the inner HTML; the element's own tag is not written.
        /// </summary>
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.WriteInnerHtml(writer);
        }
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            this.RenderChildren(writer);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return null;
        }
    }
}
