/*
 * Shows install progress through a client script that is given the Ajax URL of GetUpdateStatus.
 * That method reports the latest message, the error state and the completion of
 * ExtensionUpdater.Current.
 */
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Handlers;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    [SecuredTaskRequired(SecuredTask.Administration)]
    [PageTitle("Install Extensions")]
    [ModalPage(MinimumWidth = 640, MinimumHeight = 250)]
    [CanonicalUrl("/administration/extensions/install/status")]
    internal sealed class InstallExtensionsStatusPage : SharedSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<InstallExtensionsStatusPage>();

        protected override void CreateChildControls()
        {
            this.MainContent.Add(new KnockoutContainer(this)
            {
                EntryPoint = "InstallExtensionsStatusPage.Init",
                InputArguments = new
                {
                    getUrl = Ajax.GetUrl(GetUpdateStatus)
                }
            });
        }
        [AjaxMethod]
        private static object GetUpdateStatus()
        {
            var current = ExtensionUpdater.Current;
            // Null until an install has set Current. After the site restarts, the static field
            // starts out null again.
            if (current == null)
                return null;

            // The error state is sent both as hasError and as its negation noError, nested under
            // hasError.
            return new
            {
                message = current.LatestMessage,
                hasError = new
                {
                    hasError = current.Error,
                    noError = !current.Error
                },
                done = current.Done
            };
        }
    }
}
