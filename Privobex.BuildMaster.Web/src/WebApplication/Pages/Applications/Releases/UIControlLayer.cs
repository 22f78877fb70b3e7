/*
 * Holds two release pages and a shared tab strip. EditReleaseTargetDatePage is a modal form that
 * creates or edits one target date of a release. If the optional target date ID matches none of
 * that release's dates, it creates a new one. ApplicationReleasesOverviewPage reads filter values
 * from the query string into a ReleaseList and offers drop-downs for them. It also renders that
 * same list alone on partial requests. ReleaseTabs links the releases, release templates and
 * sequencing pages and marks the current one as selected.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using HttpException = System.Web.HttpException;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    /// <summary>
    /// Modal window to set the target date for application release.
    /// </summary>
    [Privobex.Web.PageFree.ModalPage]
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/releases/edit-target-date")]
    [Tag("releases")]
    [SecuredTaskRequired(BuildMasterSecuredTask.EditReleases)]
    internal sealed class EditReleaseTargetDatePage : ApplicationSimplePageBase
    {
        [Privobex.Web.HttpArgs.QueryStringArgument]
        public int ReleaseId { get; set; }
        /// <summary>
        /// When this is absent, or doesn't match a date of this release, the page creates a new
        /// target date.
        /// </summary>
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public int? ReleaseTargetDateId { get; set; }

        public static string BuildUrl(int applicationId, int releaseId, int? releaseTargetDateId = null)
        {
            return BuildBaseUrl<EditReleaseTargetDatePage>(applicationId, Arg("ReleaseId", releaseId), Arg("ReleaseTargetDateId", releaseTargetDateId));
        }

        protected override void CreateChildControls()
        {
            var release = DB.Releases_GetReleaseById(this.ReleaseId);
            if (release == null)
                throw new HttpException(404, "Release not found.");

            // The search covers only this release's dates. A null ID matches nothing, so the page
            // falls into create mode.
            var target = DB.Releases_GetReleaseTargetDates(release.Release_Id).FirstOrDefault(t => t.ReleaseTargetDate_Id == this.ReleaseTargetDateId);

            this.Title = (target == null ? "Create" : "Edit") + " Release Target Date";

            var txtName = new ValidatingTextBox { Required = true, MaxLength = 50, Text = target?.Target_Name };
            var txtStart = new DatePicker { Required = true, Value = (target == null) ? null : (DateTime?)target.Start_Date };
            var txtEnd = new DatePicker
            {
                DefaultText = "Same as start date",
                Value = (target == null || target.Start_Date == target.End_Date) ? null : (DateTime?)target.End_Date
            };

            var postBackBtn = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink { InnerText = "Save Target Date" };
            postBackBtn.Click += (s, e) =>
            {
                if (!this.IsValid)
                    return;

                // A blank end date, or one earlier than the start, is saved as the start date. For
                // example, start 10 May and end 8 May saves 10 May for both. A null target ID
                // creates a record instead of updating one.
                DB.Releases_CreateOrUpdateReleaseTargetDate(release.Release_Id, txtName.Text, txtStart.Value, (txtEnd.Value != null && txtEnd.Value >= txtStart.Value) ? txtEnd.Value : txtStart.Value, target?.ReleaseTargetDate_Id);

                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("Target name:", txtName),
                new SlimFormField("Start date:", txtStart),
                new SlimFormField("End date:", txtEnd),
                new ActionButtonContainer(
                    postBackBtn,
                    new CloseModalButtonLink()
                )
            );
        }
	}

    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/releases")]
	[SecuredTaskRequired(BuildMasterSecuredTask.ViewReleases)]
	[Tag("releases")]
	internal sealed class ApplicationReleasesOverviewPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ApplicationReleasesOverviewPage>(applicationId);

        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string Pipeline { get; set; }
        [Privobex.Web.HttpArgs.QueryStringArgument(IsOptional = true)]
        public string Deployable { get; set; }

        /// <summary>
        /// Set in CreateChildControls and used by PartialRender, so a partial render depends on the
        /// controls having been created first.
        /// </summary>
        private ReleaseList ctlReleases;

        /// <summary>
        /// A partial request writes only the release list, not the banner, filters or tabs.
        /// </summary>
        protected override void PartialRender(Privobex.Web.SlimHtmlTextWriter writer, string data) => ctlReleases.WriteHtml(writer);

		protected override void CreateChildControls()
        {
            var app = DB.Applications_GetApplication(this.ApplicationId).Applications_Extended.First();
            this.Title = app.Application_Name + " Releases";

            // A Count of "all" means no limit (null). Any other value uses ParseInt, and falls
            // back to 25 when that gives null. For example, "50" gives 50, and a missing or
            // unparseable value gives 25.
            this.ctlReleases =
                new ReleaseList
                {
                    Count = this.Count == "all" ? (int?)null : (AH.ParseInt(this.Count) ?? 25),
                    ReleaseStatus = this.Status,
                    ApplicationId = this.ApplicationId,
                    PipelineName = AH.NullIf(this.Pipeline,string.Empty),
                    DeployableName = AH.NullIf(this.Deployable, string.Empty)
                };

            var ddlCount = new Select(
                new[] { 25, 50, 100, 250 }.Select(n => new Option(n.ToString())),
                new Option("all", "all")
            );

            // The "any" option carries an empty value, which goes straight into ReleaseStatus.
            var ddlStatus = new Select(
                new Option("any", ""),
                Privobex.Data.DataDomain<ReleaseStatus>.GetValues().Select(v => new Option(Privobex.Data.DataDomain<ReleaseStatus>.GetName(v), v))
            );

            var ddlPipeline = new Select(
                new Option("any", ""),
                DB.Pipelines_GetPipelines().Where(p => p.Application_Id == null || p.Application_Id == this.ApplicationId).Select(p => new Option(p.Pipeline_Name))
            );

            var ddlDeployables = new Select(
                new Option("any", ""),
                DB.Applications_GetDeployables(this.ApplicationId).Select(d => new Option(d.Deployable_Name))
            );

            // The keys are the same names as the query string arguments declared above.
            var filter = new SimpleFilter(this.ctlReleases)
            {
                { "Count", ddlCount },
                { "Status", ddlStatus },
                { "Pipeline", ddlPipeline },
                { "Deployable", ddlDeployables }
            };

            this.HeadContent.Add(filter);

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title,
                    new BannerSection("Count:", ddlCount),
                    new BannerSection("Status:", ddlStatus),
                    new BannerSection("Pipeline:", ddlPipeline),
                    new BannerSection("Deployable:", ddlDeployables)
                ),
                new ContentContainer(
                    new ReleaseTabs(ReleaseTabs.SelectedTab.Releases, this.ApplicationId),
                    this.ctlReleases,
                    new ActionButtonContainer(
                        new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink { InnerText = "Create Release", Href = CreateOrEditReleasePage.BuildUrl(this.ApplicationId) }
                    ) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditReleases, null, this.ApplicationId, null, null) }
                )
            );
        }
    }

    internal sealed class ReleaseTabs : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Picks which tab the strip marks as selected.
        /// </summary>
        public enum SelectedTab
        {
            Releases,
            ReleaseTemplates,
            Sequencing
        }

        public ReleaseTabs(SelectedTab selectedTab, int applicationId)
        {
            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(new A(ApplicationReleasesOverviewPage.BuildUrl(applicationId), "Releases"), selectedTab == SelectedTab.Releases),
                    new Tab(new A(ReleaseTemplatesOverviewPage.BuildUrl(applicationId), "Release Templates"), selectedTab == SelectedTab.ReleaseTemplates),
                    new Tab(new A(ResequenceReleasesPage.BuildUrl(applicationId), "Sequencing"), selectedTab == SelectedTab.Sequencing) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditReleases, null, applicationId, null, null) }
                )
            );
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // The writer's formatting flag is saved and restored, so turning formatting off
            // affects only the tab markup and not the rest of the page.
            var format = writer.DisableFormatting;

            writer.DisableFormatting = true;
            base.WriteHtml(writer);
            writer.DisableFormatting = format;
        }
    }
}
