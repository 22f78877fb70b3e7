/*
 * A modal for editing one built-in user, selected by the "Username" query argument. It looks the
 * name up with Users_GetUser and passes the first matching user and the returned group rows to
 * CreateUserPage's CreateChildControls(user, groups) overload. If the lookup finds no user, the
 * page shows only an error box naming the requested user.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers
{
    [PageTitle("Edit User")]
    [CanonicalUrl("/administration/security/built-in/edit-user")]
    [SecuredTaskRequired(SecuredTask.Security)]
    [ModalPage]
    [Tag("security"), Tag("users")]
    internal sealed class EditUserPage : CreateUserPage
    {
        public static string BuildUrl(string username)
        {
            return BuildMasterPage.BuildBaseUrl<EditUserPage>(Arg("Username", username));
        }
        [QueryStringArgument]
        public string Username { get; set; }

        protected override void CreateChildControls()
        {
            var data = DB.Users_GetUser(Username);
            var users = data.Users;
            // Only the first returned user is edited; with no match, no form is built and nothing
            // can be saved.
            if (users.Any())
                this.CreateChildControls(users.First(), data.UserGroups);
            else
                this.MainContent.Add(
                    new InfoBox
                    {
                        BoxType = InfoBoxType.Error,
                        Controls =
                        {
                            new LiteralControl("A user with the name of "),
                            new B(Username),
                            new LiteralControl(" could not be found.")
                        }
                    }
                );
        }
    }
}
