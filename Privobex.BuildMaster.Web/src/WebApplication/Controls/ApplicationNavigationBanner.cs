/*
 * Builds the header for application pages: a breadcrumb trail, a heading and, below them, an
 * application dropdown navigation bar. The trail holds the application's group (if any), then the
 * application, then any release, build or change-script entries. Every constructor funnels into
 * the (int, string, string, sections) one, which looks up the application in ApplicationCache and
 * creates both children. The execution overloads then append entries through BreadcrumbBanner.Add
 * or this type's own Add. Implementing IEnumerable alongside the public Add methods lets callers
 * append crumbs with collection-initializer syntax after construction.
 */
using System;
using System.Collections;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ApplicationNavigationBanner : Element, IEnumerable
    {
        /// <summary>
        /// Unwraps the ApplicationId to its int Id and passes a null name, so the main constructor
        /// falls back to the cached application name.
        /// </summary>
        public ApplicationNavigationBanner(ApplicationId applicationId, string bannerTitle, params BannerSection[] bannerSections)
            : this(applicationId.Id, null, bannerTitle, bannerSections)
        {
        }
        public ApplicationNavigationBanner(int applicationId, string bannerTitle, params BannerSection[] bannerSections)
            : this(applicationId, null, bannerTitle, bannerSections)
        {
        }
        public ApplicationNavigationBanner(int applicationId, string applicationName, string bannerTitle, params BannerSection[] bannerSections)
            : base("uninclused")
        {
            // With params, omitting the sections still yields an empty array, as the change-script
            // overload does, so this only trips on an explicit null.
            if (bannerSections == null) throw new ArgumentNullException("bannerSections");
            var app = ApplicationCache.GetApplication(applicationId);
            // A name given by the caller wins; otherwise the crumb shows the name stored on the
            // cached application record.
            if (applicationName == null) applicationName = app.Application_Name;

            this.BreadcrumbBanner = new BreadcrumbBanner(bannerSections);
            this.BreadcrumbBanner.Banner.WrapperCssClasses.Add("application-navigation-banner");

            // The group crumb goes first so the trail reads group, then application; an
            // application with no group gets only its own crumb.
            if (app.ApplicationGroup_Id != null)
                this.BreadcrumbBanner.Breadcrumb.Add(app.ApplicationGroup_Name, AllApplicationsPage.BuildUrl(app.ApplicationGroup_Id));

            this.BreadcrumbBanner.Breadcrumb.Add(applicationName, ApplicationOverviewPage.BuildUrl(applicationId));
            // Overloads that later call BreadcrumbBanner.Add without an href overwrite this
            // heading text.
            this.BreadcrumbBanner.Heading.InnerText = bannerTitle;

            // The nav bar is built from the id alone and is added after the banner, so it renders
            // below it.
            this.NavBar = new ApplicationDropdownNavigationBar() { ApplicationId = applicationId };

            this.Controls.Add(this.BreadcrumbBanner, this.NavBar);
        }
        public ApplicationNavigationBanner(
            int applicationId,
            string bannerTitle,
            PipelineStageTargetExecutions_Extended exec,
            params BannerSection[] sections
        )
            : this(applicationId, exec.Application_Name, bannerTitle, sections)
        {
            // A release crumb is added only when the execution belongs to a release; the build
            // crumb after it is always added, giving application, release, build.
            if (exec.Release_Id != null)
            {
                this.BreadcrumbBanner.Add("Release " + exec.Release_Name, ReleaseOverviewPage.BuildUrl(exec.Application_Id, exec.Release_Id.Value));
            }
            this.BreadcrumbBanner.Add("Build " + exec.Build_Number, BuildOverviewPage.BuildUrl(exec));
        }
        public ApplicationNavigationBanner(
            int applicationId,
            string bannerTitle,
            PipelineStageDeploymentExecutions_Extended exec,
            params BannerSection[] sections
        )
            : this(applicationId, exec.Application_Name, bannerTitle, sections)
        {
            if (exec.Release_Id != null)
            {
                this.BreadcrumbBanner.Add("Release " + exec.Release_Name, ReleaseOverviewPage.BuildUrl(exec.Application_Id, exec.Release_Id.Value));
            }
            this.BreadcrumbBanner.Add("Build " + exec.Build_Number, BuildOverviewPage.BuildUrl(exec));
        }

        public ApplicationNavigationBanner(
            int applicationId,
            string bannerTitle,
            Executions_Related exec,
            params BannerSection[] sections
        )
            : this(applicationId, exec.Application_Name, bannerTitle, sections)
        {
            // Only these three modes get release, build and timestamp entries. Change-script
            // executions get a Change Scripts crumb instead, and any other mode keeps just the
            // group and application crumbs.
            if (exec.ExecutionMode_Code == ExecutionMode.PipelineStageTarget || exec.ExecutionMode_Code == ExecutionMode.BuildTrigger || exec.ExecutionMode_Code == ExecutionMode.PipelineStage)
            {
                if (exec.Release_Id != null)
                {
                    this.BreadcrumbBanner.Add("Release " + exec.Release_Name, ReleaseOverviewPage.BuildUrl(exec.Application_Id, exec.Release_Id.Value));
                }
                if (exec.Build_Id != null)
                {
                    this.BreadcrumbBanner.Add("Build " + exec.Build_Number, BuildOverviewPage.BuildUrl(exec));
                }
                // With no href this goes to BreadcrumbBanner.Add(text), which replaces the
                // heading, so the bannerTitle set earlier becomes the ISO 8601 creation time.
                this.BreadcrumbBanner.Add(WUtil.FormatUtcDateTime(exec.CreatedOn_Date, DateTimeFormat.ISO8601));
            }
            else if (exec.ExecutionMode_Code == ExecutionMode.DatabaseChangeScript)
            {
                // Application_Id is nullable on this type; .Value throws InvalidOperationException
                // when it holds no value.
                this.Add("Change Scripts", ChangeScriptsOverviewPage.BuildUrl(exec.Application_Id.Value));
            }
        }
        /// <summary>
        /// No sections are passed on, so the banner holds only its built-in breadcrumb-and-heading
        /// section.
        /// </summary>
        public ApplicationNavigationBanner(
            int applicationId,
            string bannerTitle,
            DatabaseChangeScriptExecutions_Extended exec
        )
            : this(applicationId, exec.Application_Name, bannerTitle)
        {
            this.Add("Change Scripts", ChangeScriptsOverviewPage.BuildUrl(exec.Application_Id));
        }

        public BreadcrumbBanner BreadcrumbBanner { get; }
        public Div NavBar { get; }

        /// <summary>
        /// Appends straight to the breadcrumb, unlike BreadcrumbBanner.Add, which turns an empty
        /// href into heading text.
        /// </summary>
        public void Add(string name, string href)
        {
            this.BreadcrumbBanner.Breadcrumb.Add(name, href);
        }
        /// <summary>
        /// The URL delegate runs only when add is true, so no link is built for a crumb that will
        /// not be shown.
        /// </summary>
        public void Add(string name, Func<string> href, bool add)
        {
            if (add) this.Add(name, href());
        }

        /// <summary>
        /// Exists so collection initializers compile against the Add methods; enumerating the
        /// banner itself throws.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes only the inner HTML, so this element adds no tag of its own and the breadcrumb
        /// banner and nav bar land directly in the page.
        /// </summary>
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            this.WriteInnerHtml(writer);
        }
        /// <summary>
        /// The WebForms render path likewise emits just the children, matching WriteHtml.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderChildren(writer);
        }
    }
}
