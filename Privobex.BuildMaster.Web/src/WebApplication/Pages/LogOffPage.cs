using System.Web;
using System.Web.Security;
using Privobex.Licensing;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    /// <summary>Signs the user out (the forms authentication cookie is dropped) and returns to the log-in page.</summary>
    [LicenseNotRequired]
    [CanonicalUrl("/log-off")]
    internal sealed class LogOffPage : SimpleHandler
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<LogOffPage>();

        protected override void ProcessRequest(HttpContext context)
        {
            FormsAuthentication.SignOut();
            context.Response.Redirect(LogInPage.BuildUrl(false), false);
        }
    }
}
