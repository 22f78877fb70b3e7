/*
 * Confirms and performs the deletion of an installed extension, then restarts the web application.
 * The extension name comes from the query string. The red button's postback callback finds the
 * extension by case-insensitive name and deletes its file. It then asks the hosting environment to
 * shut down and closes the modal, sending the opener to the extensions overview.
 */
using System;
using System.IO;
using System.Linq;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Service;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
	[ModalPage(MinimumWidth = 500, MinimumHeight = 250)]
	[CanonicalUrl("/administration/extensions/delete")]
	[SecuredTaskRequired(BuildMasterSecuredTask.ManageAdvancedSettings)]
	internal sealed class DeleteExtensionPage : BuildMasterSimplePage
	{
		[QueryStringArgument]
		public string ExtensionName { get; set; }

		public static string BuildUrl(string extensionName) => HttpArgumentProvider.BuildUrl<DeleteExtensionPage>(Arg("ExtensionName", extensionName));
		protected override void CreateChildControls()
		{
			this.Title = "Delete " + this.ExtensionName + " Extension";

			var deleteButton = new PostBackButtonLink(
				"Delete Extension",
				() =>
				{
					// An unknown name leaves extension null, so no file is deleted, but the
					// shutdown below still runs.
					var extension = ExtensionsManager.GetExtensions().FirstOrDefault(e => e.Name.Equals(this.ExtensionName, StringComparison.OrdinalIgnoreCase));
					
					if (extension != null)
					{
						File.Delete(extension.Path);
					}

					// The shutdown is requested on every click, whether or not a file was found,
					// which is why the warning text mentions a brief outage.
					System.Web.Hosting.HostingEnvironment.InitiateShutdown();
					this.CloseModalWindow(ExtensionsOverviewPage.BuildUrl());
				}
			) { Classes = { "button", "solid", "red" } };

			this.MainContent.Add(
				InfoBox.Warning(
					new P("Deleting an extension may break functionality; in addition, this will restart the site, causing a brief outage of the system.")
				),
				new ActionButtonContainer(deleteButton, new CloseModalButtonLink())
			);
		}
	}
}
