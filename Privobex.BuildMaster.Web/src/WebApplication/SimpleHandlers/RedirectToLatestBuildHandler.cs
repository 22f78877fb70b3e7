/*
 * Redirects a request for an application's builds to the overview of its most recently promoted
 * active build, or to the application overview when the application has no active builds.
 */
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [ApplicationCanonicalUrl("/builds")]
    internal sealed class RedirectToLatestBuildHandler : SimpleHandler
    {
        /// <summary>
        /// Builds the path from the id alone; for example, application 7 gives
        /// /applications/7/builds.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return "/applications/" + applicationId + "/builds";
        }

        protected override void ProcessRequest(HttpContext context)
        {
            var appId = ApplicationContext.ApplicationId;

            var builds = StoredProcs.Builds_GetBuilds(appId, null, BuildStatus.Active, null).Execute();
            if (!builds.Any())
            {
                context.Response.Redirect(ApplicationOverviewPage.BuildUrl(appId));
                return;
            }

            // Sorts by Current_Promoted_Date, newest first; because the sort is stable, among
            // equal dates the build returned first by the procedure wins.
            var latest = builds.OrderByDescending(b => b.Current_Promoted_Date).First();
            context.Response.Redirect(BuildOverviewPage.BuildUrl(latest.Application_Id, latest.Build_Id));
        }
    }
}
