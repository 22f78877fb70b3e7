/*
 * Shows a modal warning that asks for confirmation before removing the privilege named by the
 * required PrivilegeId query argument. The delete button removes that privilege, clears the cached
 * user privileges and closes the modal; Cancel closes it without any change.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
	[ModalPage]
	[PageTitle("Delete Privilege")]
	[CanonicalUrl("/administration/security/delete-privilege")]
	[SecuredTaskRequired(SecuredTask.Administer)]
	[Tag("security")]
	internal sealed class DeletePrivilegePage : BuildMasterPage
	{
		public static string BuildUrl(int privilegeId)
		{
			return BuildBaseUrl<DeletePrivilegePage>(Arg("PrivilegeId", privilegeId));
		}

		/// <summary>
		/// Required argument; without it the page has no privilege to act on.
		/// </summary>
		[QueryStringArgument]
		public int PrivilegeId { get; set; }

		protected override void CreateChildControls()
		{
			var deleteButton = new PostBackButtonLink { InnerText = "Delete Privilege" };
			// The cache is cleared after the removal so cached task grants stop including the
			// deleted privilege.
			deleteButton.Click += (s, e) =>
			{
				Privobex.BuildMaster.Data.DB.Security_RemovePrivilege(this.PrivilegeId);
				WebUserContext.InvalidateCache();
				this.CloseModalWindow();
			};

			this.MainContent.Add(
				new InfoBox(
					InfoBoxType.Warning,
					new P("Are you sure you want to delete this privilege? Deleting a privilege may result in users becoming locked out of BuildMaster."),
					new ActionButtonContainer(
						deleteButton,
						new CloseModalButtonLink { InnerText = "Cancel" }
					)
				)
			);
		}
	}
}
