/*
 * Builds a modal page that puts the application's name in its title and offers a Download button
 * next to a close button. Clicking Download posts back and redirects the browser to the
 * change-script export handler for the same application id. The page itself sends no file; the
 * handler URL built from ApplicationId does that work.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.HttpArgs;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    /// <summary>
    /// Requires only view rights on the application; the page itself offers a redirect to the
    /// export handler.
    /// </summary>
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewApplication)]
    [ApplicationCanonicalUrl("/change-scripts/download-deployment-tool")]
    [ModalPage(Width = 625, Height = 400)]
    internal sealed class DownloadChangeScriptPackagePage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Only the application id goes into the URL; no query arguments are added.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<DownloadChangeScriptPackagePage>(applicationId);
        }
        protected override void CreateChildControls()
        {
            // First() throws when no application row is returned for the id.
            var app = Privobex.BuildMaster.Data.DB.Applications_GetApplication(this.ApplicationId, null);

            this.Title = "Download " + app.Application_Name + " Change Script Deployment Tool";

            // The redirect runs only when the button posts back. It reuses the ApplicationId the
            // page was built with, so the export targets the application named in the title.
            var btnDownload = new PostBackButtonLink(
                "Download",
                () => this.Context.Response.Redirect(ExportChangeScriptsHandler.BuildUrl(this.ApplicationId))
            );

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Information, new P("The change script deployment tool is a self-contained program that you may use to execute change scripts without BuildMaster.")),
                new ActionButtonContainer(
                    btnDownload,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
