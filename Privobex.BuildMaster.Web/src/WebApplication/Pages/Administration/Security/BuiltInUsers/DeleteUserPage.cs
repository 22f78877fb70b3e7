/*
 * Asks to confirm deleting the built-in user named in the query string, and deletes that user on
 * postback. Whether that name is the logged-in user decides what is shown. For another user, a
 * warning and a Delete button appear. For oneself, only an error appears, so a user cannot delete
 * their own account from this page.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using IUserDirectoryPrincipal = Privobex.Extensibility.UserDirectories.IUserDirectoryPrincipal;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers
{
    [ModalPage]
    [PageTitle("Delete User")]
    [CanonicalUrl("/administration/security/built-in/delete-user")]
    [SecuredTaskRequired(SecuredTask.Admininstration)]
    [Tag("security"), Tag("users")]
    internal sealed class DeleteUserPage : BuildMasterPage
    {
        /// <summary>
        /// The name travels as the Username query argument, which is bound to the Username property
        /// below.
        /// </summary>
        public static string BuildUrl(string username)
        {
            return BuildBaseUrl<DeleteUserPage>(Arg("Username", username));
        }

        [QueryStringArgument]
        public string Username { get; set; }

        protected override void CreateChildControls()
        {
            // The comparison ignores case, so a login of admin matches a Username of ADMIN.
            var isCurrentUser = string.Equals(this.Username, ((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name, StringComparison.OrdinalIgnoreCase);

            // Hidden for the current user, so no postback that deletes oneself is offered.
            var btnOk = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = "Delete User",
                Visible = !isCurrentUser
            };
            btnOk.Click += (s, e) =>
            {
                // Deletes by the query-string name, then closes the modal.
                DB.Users_DeleteUser(this.Username);
                this.CloseModalWindow(false);
            };

            // Both boxes are added, but exactly one is visible, chosen by isCurrentUser; the Close
            // button is always shown.
            MainContent.Add(
                new InfoBox
                {
                    BoxType = InfoBoxType.Warning,
                    Controls =
                    {
                        new LiteralControl("Are you sure you want to delete "),
                        new B(this.Username),
                        new LiteralControl("? This user will no longer be able to log in.")
                    },
                    Visible = !isCurrentUser
                },
                new InfoBox
                {
                    BoxType = InfoBoxType.Error,
                    Controls =
                    {
                        new LiteralControl("You are currently logged in as "),
                        new B(this.Username),
                        new LiteralControl(", and cannot delete yourself.")
                    },
                    Visible = isCurrentUser
                },
                new ActionButtonContainer(
                    btnOk,
                    new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink()
                )
            );
        }
    }
}
