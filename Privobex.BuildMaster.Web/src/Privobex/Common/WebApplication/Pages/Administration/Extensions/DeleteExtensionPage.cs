/*
 * Shows a confirmation dialog for removing one extension, named by the query string. Pressing the
 * delete button removes that extension's file and starts an ASP.NET application shutdown so the
 * site restarts without it. It then closes the modal and sends the opener to the extensions
 * overview.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    [SecuredTaskRequired(SecuredTask.Administration)]
    [ModalPage(MinimumWidth = 500, MinimumHeight = 250)]
    [CanonicalUrl("/administration/extensions/delete")]
    internal sealed class DeleteExtensionPage : SharedSimplePage
    {
        [QueryStringArgument]
        public string ExtensionName { get; set; }

        public static string BuildUrl(string extensionName) => HttpArgumentProvider.BuildUrl<DeleteExtensionPage>(Arg("ExtensionName", extensionName));

        protected override void CreateChildControls()
        {
            this.Title = $"Delete {this.ExtensionName} Extension";

            var deleteButton = new PostBackButtonLink("Delete Extension", () =>
            {
                // Names match regardless of case, so an ExtensionName of "git" finds an extension
                // named "Git". When nothing matches, no file is deleted, but the restart below
                // still happens.
                var extension = GetExtensions().FirstOrDefault(e => e.Name.Equals(this.ExtensionName, StringComparison.OrdinalIgnoreCase));
                if (extension != null)
                    File.Delete(extension.Path);

                // Runs after the delete, so the restarted application no longer finds the removed
                // file.
                HostingEnvironment.InitiateShutdown();

                this.CloseModalWindow(ExtensionsOverviewPage.BuildUrl());
            })
            {
                Classes = { "button", "solid", "red" }
            };

            this.MainContent.Add(
                InfoBox.Warning(new P("Deleting an extension may break functionality; in addition, this will restart the site, causing a brief outage of the system.")),
                new ActionButtonContainer(
                    deleteButton,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
