/*
 * Lists builds for one application, or for all applications when the resolved application id is
 * global, with filter dropdowns for application or release, count and status. The id handed in
 * through IApplicationHandler decides the mode. It sets the title, chooses whether the application
 * dropdown or the release dropdown is shown and registered with the filter, and decides whether
 * Create Build can appear. The Count, Status and ReleaseNumber query arguments flow into the
 * BuildHistory control that renders the rows.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [CanonicalUrl("/builds")]
    [SecuredTaskRequired(BuildMasterSecuredTask.GetBuild)]
    [AllowGlobalAccess]
    internal sealed class ListBuildsPage : BuildMasterSimplePage, IApplicationHandler
    {
        public static string BuildUrl(ApplicationId applicationId = default(ApplicationId))
        {
            return BuildMasterSimplePage.BuildUrl<ListBuildsPage>(applicationId);
        }

        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }
        /// <summary>
        /// Set through the IApplicationHandler interface, separately from the query-string property
        /// above. CreateChildControls reads this one to choose between global and per-application
        /// mode.
        /// </summary>
        ApplicationId IApplicationHandler.ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            var appId = ((IApplicationHandler)this).ApplicationId;
            // Only a non-global handler id overwrites the query-string value. In global mode,
            // this.ApplicationId keeps whatever the query string gave, and that value is what
            // BuildHistory and Create Build use.
            if (!appId.IsGlobal)
                this.ApplicationId = appId;

            this.Title = (appId.Name ?? "All") + " Builds";

            // Count "all" gives a null BuildCount. Any other value goes through AH.ParseInt, and a
            // null result there falls back to 25, the first count option offered below.
            var buildHistory = new BuildHistory
            {
                ShowApplicationName = appId.IsGlobal,
                ApplicationId = this.ApplicationId,
                BuildCount = this.Count == "all" ? (int?)null : (AH.ParseInt(this.Count) ?? 25),
                BuildStatus = this.Status,
                ReleaseNumber = this.ReleaseNumber
            };

            var ddlApps = new Select(
                new Option("any", "")
            );
            if (appId.IsGlobal)
            {
                // Offers only applications for which the current user passes the GetBuild check.
                ddlApps.Controls.AddRange(
                    ApplicationCache.GetApplications()
                        .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.GetBuild, applicationId: a.Application_Id))
                        .Select(a => new Option(a.Application_Name, a.Application_Id.ToString()))
                        .ToArray()
                );
            }

            var ddlCounts = new Select(
                   new[] { 25, 50, 100, 250, 500 }.Select(n => new Option(n.ToString())),
                   new Option("all", "all")
            );

            var ddlStatuses = new Select(
                new Option("any status", ""),
                DataDomain<BuildStatus>.ToArray().Select(s => new Option(s))
            );

            var ddlReleases = new Select(
                new Option("any release", "")
            );
            if (!appId.IsGlobal)
            {

                // Releases are listed only for a single application. Each option shows the release
                // name but submits the release number.
                ddlReleases.Controls.AddRange(
                    DB.Releases_GetReleasesSlim(applicationId: this.ApplicationId)
                      .Select(r => new Option(r.Release_Name, r.Release_Number))
                      .ToArray()
                );
            }

            // Keys come from nameof on the query properties, so renaming a property also renames
            // the filter key bound to it.
            var simpleFilter = new SimpleFilter(buildHistory)
            {
                { nameof(this.Count), ddlCounts },
                { nameof(this.Status), ddlStatuses }
            };
            // Only one of the application and release dropdowns is registered, and it matches the
            // banner section made visible below.
            if (appId.IsGlobal)
                simpleFilter.Add(nameof(this.ApplicationId), ddlApps);
            else
                simpleFilter.Add(nameof(this.ReleaseNumber), ddlReleases);

            this.HeadContent.Add(simpleFilter);

            // Create Build shows only for a specific application and only for a user who may
            // create builds there. In global mode the banner shows the application dropdown in
            // place of the release dropdown.
            this.MainContent.Add(
                new BuildMasterBanner(
                    appId,
                    "Builds",
                    new BannerSection("Application:", ddlApps) { Visible = appId.IsGlobal },
                    new BannerSection("Release:", ddlReleases) { Visible = !appId.IsGlobal },
                    new BannerSection("Count:", ddlCounts),
                    new BannerSection("Status:", ddlStatuses)
                ),
                new ContentContainer(
                    buildHistory,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateBuildPage.BuildUrl(this.ApplicationId.Id), "Create Build")
                        {
                            Visible = !this.ApplicationId.IsGlobal && WebUserContext.CanPerformTask(BuildMasterSecuredTask.CreateBuild, applicationId: this.ApplicationId)
                        }
                    )
                )
            );
        }
    }
}
