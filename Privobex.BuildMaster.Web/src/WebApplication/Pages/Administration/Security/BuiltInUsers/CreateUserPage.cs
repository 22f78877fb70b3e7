/*
 * Renders a modal form for a built-in user and saves it on postback. The parameterless
 * CreateChildControls passes nulls, which gives the empty create form. The overload, given an
 * existing user and groups, prefills the fields and locks the name. On Ok, group names typed as
 * tags that are not stored yet are created first. The user is then saved with its groups as an XML
 * list, the password is set only when one was entered, and the modal closes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltInUsers
{
    [ModalPage]
    [PageTitle("Create User")]
    [CanonicalUrl("/administration/security/built-in/create-user")]
    [SecuredTaskRequired(SecuredTask.Admininstration)]
    [Tag("security"), Tag("users")]
    internal class CreateUserPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<CreateUserPage>();
        }
        
        protected override void CreateChildControls()
        {
            this.CreateChildControls(null, null);
        }

        protected void CreateChildControls(Data.Tables.Users user, IEnumerable<UserGroups> userGroups)
        {
            var txtUsername = new ValidatingTextBox { Required = true, MaxLength = 250 };
            // A password is required only when creating; for an existing user an empty box means
            // the password is kept, as the check at save time shows.
            var txtPassword = new PasswordTextBox { Required = user == null };
            var txtDisplayName = new ValidatingTextBox { Required = true, MaxLength = 250 };
            var txtEmailAddress = new ValidatingTextBox { MaxLength = 250 };
            var chkUserMustChangePassword = new System.Web.UI.WebControls.CheckBox { Text = "User must change password on next login" };

            if (user != null)
            {
                txtUsername.Text = user.User_Name;
                txtUsername.Enabled = false;
                txtPassword.DefaultText = "unchanged";
                txtDisplayName.Text = user.Display_Name;
                txtEmailAddress.Text = user.Email_Address;
                chkUserMustChangePassword.Checked = (bool)user.ChangePasswordOnLogin_Indicator;
            }

            // Offers every stored group name as a tag and also lets new names be typed; the click
            // handler creates those new names before the user is saved.
            var txtGroups = new TagTextBox
            {
                ID = "txtGroups",
                AllowTagCreation = true,
                Tags = DB.Users_GetGroups().Select(g => g.Group_Name)
            };

            if (userGroups != null)
                txtGroups.SelectedTags.AddRange(userGroups.Select(ug => ug.Group_Name));

            var btnOk = new Privobex.Web.Controls.ButtonLinks.PostBackButtonLink
            {
                InnerText = (user == null) ? "Create User" : "Save Changes"
            };

            btnOk.Click += (s, e) =>
            {
                // Creates each selected name missing from the stored groups, so every group named
                // in the XML below exists when the user is saved.
                foreach (var newGroup in txtGroups.SelectedTags.Except(DB.Users_GetGroups().Select(g => g.Group_Name)))
                    DB.Users_CreateOrUpdateGroup(newGroup, null);

                DB.Users_CreateOrUpdateUser(
                    txtUsername.Text,
                    txtDisplayName.Text,
                    txtEmailAddress.Text,
                    new XDocument(
                        new XElement(
                            "groups",
                            from g in txtGroups.SelectedTags
                            select new XElement("group", g)
                        )
                    ).ToString(SaveOptions.DisableFormatting),
                    (YNIndicator)chkUserMustChangePassword.Checked
                );

                // An empty box skips this call, which is how an edit leaves the stored password
                // unchanged.
                if (!string.IsNullOrEmpty(txtPassword.Text))
                    UserDirectory.BuiltInDirectory.SetPassword(txtUsername.Text, txtPassword.Text, false);

                this.CloseModalWindow(false);
            };

            MainContent.Add(
                new SlimFormField("User name:", txtUsername),
                new SlimFormField("Password:", new Div(txtPassword), new Div(chkUserMustChangePassword)),
                new SlimFormField("Display name:", txtDisplayName),
                new SlimFormField("Email address:", txtEmailAddress),
                new SlimFormField("Groups:", txtGroups),
                new ActionButtonContainer(btnOk, new Privobex.Web.Controls.ButtonLinks.CloseModalButtonLink())
            );
        }
    }
}
