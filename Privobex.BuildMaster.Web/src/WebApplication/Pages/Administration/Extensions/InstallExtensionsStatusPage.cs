/*
 * Modal page that shows the progress of an extension update by polling the current
 * ExtensionUpdater. It renders a Knockout container whose script entry point receives the URL of
 * GetUpdateStatus.
 */
using System;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Service;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Ajax = Privobex.Web.Controls.Ajax;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
	[SecuredTaskRequired(BuildMasterSecuredTask.ManageAdvancedSettings)]
	[PageTitle("Install Extensions")]
	[ModalPage(MinimumWidth = 640, MinimumHeight = 250)]
	[CanonicalUrl("/administration/extensions/install/status")]
	internal sealed class InstallExtensionsStatusPage : BuildMasterSimplePage
	{
		public static string BuildUrl() => HttpArgumentProvider.BuildUrl<InstallExtensionsStatusPage>();

		protected override void CreateChildControls()
		{
			this.MainContent.Add(
				new KnockoutContainer(this)
				{
					EntryPoint = "InstallExtensionsStatusPage.Init",
					InputArguments = new { statusUrl = Ajax.GetUrl(new Func<object>(GetUpdateStatus)) },
				}
			);
		}

		[AjaxMethod]
		private static object GetUpdateStatus()
		{
			var updater = ExtensionUpdater.Current;

			// Returns null when no updater has been stored in Current, so the client receives no
			// status object.
			if (updater == null) return null;

			// details is always the opposite of error, so exactly one message style applies, and
			// finished mirrors Done.
			return new
			{
				message = updater.LatestMessage,
				messageType = new
				{
					error = updater.Error,
					details = !updater.Error
				},
				finished = updater.Done
			};
		}
	}
}
