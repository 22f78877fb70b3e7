/*
 * Renders the build history page for one application, with filter dropdowns for how many builds to
 * show, build status and release. The optional query-string values are read into properties and
 * handed to a BuildHistory control. A SimpleFilter ties three dropdowns to that control under the
 * same argument names. The same dropdown instances also appear in the navigation banner. Below the
 * banner come tabs to the sibling build pages, the build list, and a Create Build button that only
 * users allowed to create build artifacts can see.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    [ApplicationCanonicalUrl("/builds")]
    [ApplicationAlternateUrl("/packages")]
    [SecuredTaskRequired(BuildMasterSecuredTask.Build_ViewBuilds)]
    [Tag("builds")]
    internal sealed class BuildHistoryPage : ApplicationPageBase
    {
        /// <summary>
        /// Each filter arrives as a raw string and may be absent; Count in particular is only
        /// interpreted in CreateChildControls.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        /// <summary>
        /// A null releaseNumber (the default) gives the plain builds URL used by the Builds tab;
        /// otherwise the value goes under the ReleaseNumber argument name, the same name the
        /// property above is bound from.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null)
        {
            return ApplicationPageBase.BuildBaseUrl<BuildHistoryPage>(applicationId, Arg("ReleaseNumber", releaseNumber));
        }

        protected override void CreateChildControls()
        {
            this.Title = this.ApplicationName + " Build History";

            // The filter values go into the BuildHistory control as it is created, so they are set
            // before the control joins the page.
            var builds = new BuildHistory
            {
                ApplicationId = this.ApplicationId,
                BuildCount = this.Count == "all" ? (int?)null : AH.ParseInt(this.Count) ?? 25,
                BuildStatus = this.Status,
                ReleaseNumber = this.ReleaseNumber
            };

            // Each numeric option's text doubles as its value, so choosing "250" yields a Count of
            // "250", which the parse above turns back into 250.
            var buildCountSelect = new Select(
                new[] { 25, 50, 100, 250, 500 }.Select(n => new Option(n.ToString())),
                new Option("all", "all")
            );

            // The empty value of "any status" leaves BuildStatus as an empty string rather than a
            // status name.
            var buildStatusSelect = new Select(
                new Option("any status", ""),
                DataDomain<Privobex.BuildMaster.Data.Domains.BuildStatus>.ToArray().Select(s => new Option(s))
            );

            // Users pick by release name, but the value submitted is the release number, which
            // matches the ReleaseNumber argument.
            var releaseSelect = new Select(
                new Option("any release", ""),
                DB.Releases_GetReleases(this.ApplicationId).Select(r => new Option(r.Release_Name, r.Release_Number))
            );

            // The keys must match the query-string property names above, so a selection comes back
            // into Count, Status or ReleaseNumber on the next request.
            var filter = new SimpleFilter(builds)
            {
                { "Count", buildCountSelect },
                { "Status", buildStatusSelect },
                { "ReleaseNumber", releaseSelect }
            };

            this.HeadContent.Add(filter);

            this.MainContent.Add(
                new ApplicationNavigationBanner(
                    this.ApplicationId, 
                    "Builds",
                    new Privobex.Web.Controls.Layout.BannerSection("Count:", buildCountSelect),
                    new Privobex.Web.Controls.Layout.BannerSection("Release:", releaseSelect),
                    new Privobex.Web.Controls.Layout.BannerSection("Status:", buildStatusSelect)
                ),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Builds", BuildHistoryPage.BuildUrl(this.ApplicationId), true),
                        new Tab("Triggers", ApplicationAutomaticBuildTriggersPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Deployments", ExecutionHistoryPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Unit Tests", BuildTestResultsPage.BuildUrl(this.ApplicationId), false)
                    ),
                    builds,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateBuildPage.BuildUrl(this.ApplicationId), "Create Build")
                        {
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Builds_CreateBuildArtifacts, applicationId: this.ApplicationId)
                        }
                    )
                )
            );
        }
    }
}
