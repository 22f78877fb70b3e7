/*
 * Offers a modal with one button that clears the cached per-user task grants and closes the
 * window, and a Cancel link that closes it without clearing anything. Its text says that edits to
 * roles, privileges, users and groups already clear the cache, so the button is meant for changes
 * made elsewhere, such as Active Directory group membership.
 */
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security
{
	[ModalPage(Width = 600, Height = 400)]
	[PageTitle("Invalidate Privileges Cache")]
	[CanonicalUrl("/administration/security/invalidate-cache")]
	[SecuredTaskRequired(SecuredTask.Administer)]
	[Tag("security")]
	internal sealed class InvalidatePrivilegesCachePage : BuildMasterPage
	{
		/// <summary>
		/// Takes no arguments, since the page acts on the whole cache rather than on one record.
		/// </summary>
		public static string BuildUrl()
		{
			return BuildBaseUrl<InvalidatePrivilegesCachePage>();
		}

		protected override void CreateChildControls()
		{
			var invalidateButton = new PostBackButtonLink { InnerText = "Invalidate Cache" };
			// Only the cache is touched here; no role, privilege or user data is changed before
			// the modal closes.
			invalidateButton.Click += (s, e) =>
			{
				WebUserContext.InvalidateCache();
				this.CloseModalWindow();
			};

			this.MainContent.Add(
				new InfoBox(
					InfoBoxType.Info,
					new P(
						"Invalidating the cache will clear all cached ",
						"tasks that are granted or restricted to individual users. ",
						"The cache is automatically invalidated when roles are edited/deleted, privileges are granted/restricted/removed, and users/groups are added/removed."
					),
					new P(
						"This action is normally only necessary when user group membership changes within Active Directory. "
					)
				),
				new ActionButtonContainer(
					invalidateButton,
					new CloseModalButtonLink { InnerText = "Cancel" }
				)
			);
		}
	}
}
