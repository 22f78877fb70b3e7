using System.Linq;
using System.Threading.Tasks;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    /// <summary>
    /// Modal page that installs or updates the extensions named (comma-separated) in the query string,
    /// then follows the run on the status page.
    /// </summary>
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageAdvancedSettings)]
    [PageTitle("Install Extensions")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 250)]
    [CanonicalUrl("/administration/extensions/install")]
    internal sealed class InstallExtensionsPage : BuildMasterSimplePage
    {
        [QueryStringArgument]
        public string Extensions { get; set; }

        public static string BuildUrl(string extensions) => HttpArgumentProvider.BuildUrl<InstallExtensionsPage>(Arg("Extensions", extensions));

        protected override void CreateChildControls()
        {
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
                        ExtensionUpdater.Current = new ExtensionUpdater(extensionsToInstall);
                        // runs in the background; the status page reports its progress
                        _ = Task.Run(ExtensionUpdater.Current.UpdateAsync);
                        this.RedirectAndCompleteRequest(InstallExtensionsStatusPage.BuildUrl());
                    }),
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
