/*
 * Asks for confirmation before deleting the role named by the required RoleId argument, and shows
 * that role's name in the warning. The delete handler refuses when only one role exists; otherwise
 * it deletes the role, clears the privilege cache and closes the modal.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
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
	[PageTitle("Delete Role")]
	[CanonicalUrl("/administration/security/delete-role")]
	[SecuredTaskRequired(SecuredTask.Administer)]
	[Tag("security")]
	internal sealed class DeleteRolePage : BuildMasterPage
	{
		public static string BuildUrl(int roleId)
		{
			return BuildBaseUrl<DeleteRolePage>(Arg("RoleId", roleId));
		}

		[QueryStringArgument]
		public int RoleId { get; set; }

		protected override void CreateChildControls()
		{
			var deleteButton = new PostBackButtonLink { InnerText = "Delete Role" };
			deleteButton.Click += (s, e) =>
			{
				// Take(2) stops after two rows, which is enough to tell one role from several.
				// With one role, Count() is 1 and an InvalidOperationException is thrown before
				// anything is deleted; with two or more it is 2 and deletion goes ahead.
				var workingroles = DB.Security_GetRoles(null);
				if(workingroles.Take(2).Count() == 1)
					throw new System.InvalidOperationException("Cannot delete the last role.");
					
				DB.Security_DeleteRole(RoleId);
				WebUserContext.InvalidateCache();
				this.CloseModalWindow();
			};

			// Loaded each time the controls are built, for the message; First throws if no role
			// has this id.
			string roleName = StoredProcs.Security_GetRole(RoleId).Execute().Roles.First().Role_Name;
			this.MainContent.Add(
				new InfoBox(
					InfoBoxType.Warning,
					new P("Are you sure you want to delete the \"" + roleName + "\" role? Deleting a role may result in users becoming locked out of BuildMaster."),
					new ActionButtonContainer(
						deleteButton,
						new CloseModalButtonLink { InnerText = "Cancel" }
					)
				)
			);
		}
	}
}
