/*
 * Shows a release list across applications, filtered by application, release status and row count
 * taken from optional query-string arguments. CreateChildControlsAsync builds the list from those
 * arguments. It then builds three select lists and binds them to the list through a SimpleFilter
 * keyed by the same argument names. The same select instances also appear in the page banner.
 * PartialRender writes only that list, so it relies on the field set during control creation.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.Security.ApplicationGroups;
using Privobex.BuildMaster.Web.Security.Applications;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    [CanonicalUrl("/releases")]
    [PageTitle("All Releases")]
    internal sealed class AllReleasesPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Set in CreateChildControlsAsync and read by PartialRender; it is the one control both of
        /// them share.
        /// </summary>
        private ReleaseList ctlReleases;

        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<AllReleasesPage>();
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }

        /// <summary>
        /// Renders just the release list for a partial refresh, not the banner or filter.
        /// </summary>
        protected override void PartialRender(SlimHtmlTextWriter writer, string data) => this.ctlReleases.WriteHtml(writer);

        protected override async Task CreateChildControlsAsync()
        {
            {
                // "all" gives a null Count. Any other value goes through AH.ParseInt and falls
                // back to 25 when that yields null, so "100" gives 100 while a missing or
                // non-numeric value gives 25.
                this.ctlReleases = new ReleaseList
                {
                    Count = this.Count == "all" 
                        ? (int?)null 
                        : (AH.ParseInt(this.Count) ?? 25),
                    ReleaseStatus = this.Status,
                    ApplicationId = this.ApplicationId,
                    ShowApplicationName = true
                };

                // Starts with "any" (empty value), then lists only the applications on which the
                // current user holds ViewApplications, checked per application id.
                var applications = new[]
                    {
                        new Option("any", "")
                    }
                    .Concat(
                        (await new DB.Context(false).Applications_GetApplicationsAsync())
                            .Where(a => WebUserContext.CanPerformTask(ApplicationPrivileges.ViewApplications, applicationId: a.Application_Id))
                            .Select(a => new Option(a.Application_Name, a.Application_Id.ToString()))
                    );
                var selApplications = new Select(applications);

                // Offers 25, 50, 100 and 250, plus "all", which the Count expression above maps to
                // null.
                var counts = new[]
                {
                    25, 50, 100, 250
                }
                .Select(n => new Option(n.ToString()))
                .Concat(new[]
                {
                    new Option("all", "all")
                });
                var selCounts = new Select(counts);

                // Offers "any" (empty value), then each release status by its name.
                var statuses = new[]
                    {
                        new Option("any", "")
                    }
                    .Concat(ReleaseStatus.GetValues().Select(v => new Option(ReleaseStatus.GetName(v), v)));
                var selStatuses = new Select(statuses);


                // The keys match the page's query-string property names, linking each select to
                // the argument that feeds the list.
                var links = new SimpleFilter(this.ctlReleases)
                {
                    { "ApplicationId", selApplications },
                    { "Count", selCounts },
                    { "Status", selStatuses }
                };

                this.HeadContent.Add(links);
                this.MainContent.Add(
                    new Banner("Releases", 
                        new BannerSection("Count:", selCounts),
                        new BannerSection("Application:", selApplications),
                        new BannerSection("Status:", selStatuses)
                    ),
                    new ContentContainer(this.ctlReleases)
                );

            }
        }
    }
}
