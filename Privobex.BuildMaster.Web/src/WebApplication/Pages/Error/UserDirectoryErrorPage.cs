/*
 * Explains that a user directory failed to load, naming it by the Name and Id query values. It
 * gives console steps to reset the built-in directory and a link that restarts the web application
 * through an Ajax method. Its attributes exempt it from the license requirement and from
 * integrated authentication.
 */
using System;
using System.Web;
using System.Web.Hosting;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Licensing;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Error
{
    [CanonicalUrl("/errors/directory")]
    [LicenseNotRequired]
    [Security.SkipIntegratedAuthentication]
    internal sealed class UserDirectoryErrorPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Puts both values into the query string, where the optional Id and Name properties read
        /// them back.
        /// </summary>
        public static string BuildUrl(int id, string name)
        {
            return BuildHttpArgsUrl<UserDirectoryErrorPage>(Arg("Id", id), Arg("Name", name));
        }

        /// <summary>
        /// Optional, so a missing value formats as empty text, for example "(ID=)" when no Id is
        /// given.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? Id { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Name { get; set; }

        protected override void CreateChildControls()
        {
            // Environment.MachineName puts the name of the machine running the web application
            // into the instructions, telling the administrator which server to log into.
            this.MainContent.Add(
                new Banner("User Directory Error"),
                new ContentContainer(
                    InfoBox.Error(
                        new P(string.Format("There was an error attempting to load the user directory '{0}' (ID={1}). This is likely ", this.Name, this.Id),
                              "a result of the PrivobexCore extension failing to load, or some other custom user directory load failure.")
                    ),
                    new P(
                        "If fixing the extension load error does not resolve the problem, a " + PrivobexLib.ApplicationName + " system administrator ",
                        "can re-enable the built-in directory and Admin account by logging into the " + PrivobexLib.ApplicationName + " server (i.e. " + Environment.MachineName + ") ",
                        "and executing the following command:"
                    ),
                    new Element("code", "(" + PrivobexLib.ApplicationName.ToLower() + "-installation-directory)\\Service> .\\bmservice.exe resetadminpassword") {
                        Class = "console"
                    },
                    new P(
                        "Once the user directory is reset, the " + PrivobexLib.ApplicationName + " web application must be restarted ",
                        "which can be done by clicking here: "
                    ) {
                        new A(
                            Ajax.GetUrl(RestartWeb),
                            "Restart Web Application"
                        )
                    },
                    new P(
                        "It is also recommended that all users clear their cookies before attempting to visit " + PrivobexLib.ApplicationName + " again."
                    )
                )
            );       
        }

        /// <summary>
        /// Reached through the link that Ajax.GetUrl builds. It first asks ASP.NET hosting to shut
        /// down the application, then redirects the browser to the site root, and the next request
        /// starts the application again.
        /// </summary>
        [AjaxMethod]
        private static void RestartWeb(HttpContext c)
        {
            HostingEnvironment.InitiateShutdown();
            c.Response.Redirect("/");
        }
    }
}
