/*
 * Handles the site root by redirecting: a user who may view exactly one application goes to that
 * application's overview, and anyone else goes to the list of all applications.
 */
using System.Data;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Users;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication
{
    [CanonicalUrl("/")]
    [AlternateUrl("/Default.aspx")]
    internal sealed class Default : IHttpHandler
    {
        /// <summary>
        /// The handler keeps no per-request state, so one instance can serve many requests.
        /// </summary>
        bool IHttpHandler.IsReusable => true;
        void IHttpHandler.ProcessRequest(HttpContext context) => context.Response.Redirect(GetRedirectUrl(context));

        private static string GetRedirectUrl(HttpContext context)
        {
            // The applications the requesting user may view.
            var rows = StoredProcs.Applications_GetApplications(null).ExecuteDataTable().Rows.Cast<DataRow>()
                .Where(r => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ApplicationView, applicationId: (int)r["Application_Id"])).ToList();
            // Applications are first filtered by the current user's ApplicationView permission.
            // Zero visible applications and several visible applications both lead to the list.
            if (rows.Count == 1)
                return ApplicationOverviewPage.BuildUrl((int)rows[0]["Application_Id"]);
            return WUtil.RoutedUrl<AllApplications>();
        }
    }
}
