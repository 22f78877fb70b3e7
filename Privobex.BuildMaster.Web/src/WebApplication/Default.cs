/*
 * Handles the site root and /Default.aspx by redirecting. When the application query run with
 * UserId 2 returns exactly one row, the browser goes straight to that application's overview;
 * otherwise it goes to the list of all applications.
 */
using System.Data;
using System.Web;
using System.Web.SessionState;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users;
using Privobex.Data;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication
{
    [CanonicalUrl("/")]
    [AlternateUrl("/Default.aspx")]
    internal sealed class Default : IHttpHandler
    {
        /// <summary>
        /// Keeps no per-request state, so one instance can serve every request.
        /// </summary>
        bool IHttpHandler.IsReusable => true;
        void IHttpHandler.ProcessRequest(HttpContext context) => context.Response.Redirect(GetRedirectUrl(context));

        private static string GetRedirectUrl(HttpContext context)
        {
            DataTable dt = StoredProcs.Applications_GetApplications(UserId: 2).ExecuteDataTable();
            if (dt.Rows.Count == 1)
                return ApplicationOverviewPage.BuildUrl((int)dt.Rows[0]["Application_Id"]);
            return WUtil.RoutedUrl<AllApplications>();
        }
    }
}
