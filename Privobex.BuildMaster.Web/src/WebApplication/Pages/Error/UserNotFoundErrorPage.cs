/*
 * Shows an error page for a user who cannot be loaded from the user directory, naming the user and
 * directory taken from the query string. A postback button blanks the forms authentication cookie,
 * signs out and sends the browser to the site root. An Ajax link calls RestartWeb, which asks the
 * hosting environment to shut the application down. BuildUrl makes the link whose query string
 * fills the two properties read in CreateChildControls.
 */
using System;
using System.Web;
using System.Web.Hosting;
using System.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Authentication;
using Privobex.Licensing;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Error
{
    [CanonicalUrl("/errors/user-not-found")]
    [LicenseNotRequired]
    internal sealed class UserNotFoundErrorPage : BuildMasterSimplePage
    {
        /// <summary>
        /// The caller passes the user name first, but the query string carries the directory name
        /// first; each value binds back to the property of the same name.
        /// </summary>
        public static string BuildUrl(string userName, string directoryName)
        {
            return HttpArgumentProvider.BuildUrl<UserNotFoundErrorPage>(
                Arg("DirectoryName", directoryName),
                Arg("UserName", userName)
            );
        }

        /// <summary>
        /// Both arguments are optional, so the page still renders without them; the message then
        /// shows empty quotes, because concatenating a null string yields an empty one.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string DirectoryName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string UserName { get; set; }

        protected override void CreateChildControls()
        {
            var button = new PostBackButtonLink("Clear Authentication Cookies", () =>
            {
                // Adding a cookie with the forms cookie name and no value overwrites the browser's
                // stored ticket, alongside SignOut.
                Context.Response.Cookies.Add(new HttpCookie(FormsAuthentication.FormsCookieName, null));
                FormsAuthentication.SignOut();

                // Sends the browser to the root once the cookies are cleared, so it does not come
                // back to this page.
                Context.Response.RedirectAndCompleteRequest("/");

            });

            this.MainContent.Add(
                new Banner("User Not Found"),
                new ContentContainer(
                    InfoBox.Error(
                        new P(
                            "There was an error attempting to load the user '" + this.UserName + "' from the user directory '" + this.DirectoryName + "'. ",
                            "This can be caused by an invalid user name or if cookies are not cleared after switching directory providers."
                        ),
                        new ActionButtonContainer(button)
                    ),
                    new P(
                        "If the user exists and clearing cookies does not resolve the problem, a " + PrivobexLib.ApplicationName + " system administrator ",
                        "can re-enable the built-in directory and Admin account by logging into the " + PrivobexLib.ApplicationName + " server (i.e. " + Environment.MachineName + ") ",
                        "and executing the following command:"
                    ),

                    new Element(
                        "code",
                        "(" + PrivobexLib.ApplicationName.ToLower() + "-installation-directory)\\Service> .\\bmservice.exe resetadminpassword"
                    )
                    {
                        Class = "console"
                    },
                    new P(
                        "Once the user directory is reset, the " + PrivobexLib.ApplicationName + " web application must be restarted ",
                        "which can be done by clicking here: ",
                        new A(
                            Ajax.GetUrl((Action<HttpContext>)RestartWeb),
                            "Restart Web Application"
                        )
                    ),
                    new P(
                        "It is also recommended that all users clear their cookies before attempting to visit " + PrivobexLib.ApplicationName + " again."
                    )
                )
            );
        }

        [AjaxMethod]
        private static void RestartWeb(HttpContext c)
        {
            // Asks ASP.NET to unload this application domain; the redirect sends the browser to
            // the root, whose request is served by a fresh application.
            HostingEnvironment.InitiateShutdown();
            c.Response.Redirect("/");
        }
    }
}
