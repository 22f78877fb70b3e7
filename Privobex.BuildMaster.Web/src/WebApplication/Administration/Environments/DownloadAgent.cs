/*
 * Handles the agent download route by redirecting to an external installer location. The final
 * segment of that location is the version of the assembly containing Util, cut to three parts.
 * BuildUrl reads the canonical URL from the class attribute, so links always match the declared
 * route.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.PageFree;
namespace Privobex.BuildMaster.Web.WebApplication.Administration.Environments
{
    [CanonicalUrl("/administration/environments/download-agent")]
    [AlternateUrl("/Administration/Environments/DownloadAgent.ashx", RedirectType = RedirectType.TemporaryRedirect)]
    [Tag("servers")]
    [Tag("agents")]
    internal sealed class DownloadAgent : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.Redirect("http://downloads.example/files/buildmaster/agent-installer/" + typeof(Util).Assembly.GetName().Version.ToString(3));
        }

        public static string BuildUrl()
        {
            return typeof(DownloadAgent).GetCustomAttribute<CanonicalUrlAttribute>().CanonicalUrl;
        }
    }
}
