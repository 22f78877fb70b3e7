/*
 * Confirms and starts installing or updating the extensions named in a comma-separated query
 * string value. Pressing Install stores a new ExtensionUpdater in its static Current and starts
 * its UpdateAsync. It then redirects to the install status page while the download continues.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Hosting;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ExtensionUpdater = Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions.ExtensionUpdater;
using InstallExtensionsStatusPage = Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions.InstallExtensionsStatusPage;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    [SecuredTaskRequired(SecuredTask.Administration)]
    [PageTitle("Install Extensions")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 250)]
    [CanonicalUrl("/administration/extensions/install")]
    internal sealed class InstallExtensionsPage : SharedSimplePage
    {
        [QueryStringArgument]
        public string Extensions { get; set; }

        public static string BuildUrl(string extensions) => HttpArgumentProvider.BuildUrl<InstallExtensionsPage>(Arg("Extensions", extensions));

        protected override void CreateChildControls()
        {
            // Split on commas with no trimming or removal of empty entries, so "A, B" yields "A"
            // and " B", and a trailing comma adds an empty name.
            var extensionsToInstall = this.Extensions.Split(',');

            this.MainContent.Add(
                new Div(
                    InfoBox.Info("Installing or updating extensions will require a service and website restart, causing a short outage."),
                    new P("Click ", new B("Install"), " below to install or update the following extensions:"),
                    new Ul(extensionsToInstall.Select(e => new Li(e)))
                ),
                new ActionButtonContainer(
                    new PostBackButtonLink("Install", () =>
                    {
                        // Replaces any updater stored earlier in Current.
                        ExtensionUpdater.Current = new ExtensionUpdater(extensionsToInstall);

#pragma warning disable CS4014 // operation runs in background on background thread, not ASP.NET thread
                        // Not awaited, so the postback returns at once while UpdateAsync keeps
                        // running on a thread-pool thread.
                        Task.Run(ExtensionUpdater.Current.UpdateAsync);
#pragma warning restore CS4014 // operation runs in background on background thread, not ASP.NET thread

                        this.RedirectAndCompleteRequest(InstallExtensionsStatusPage.BuildUrl());
                    }),
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
