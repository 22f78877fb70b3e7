/*
 * Shows a modal form that lets a signed-in user of the built-in user directory change their own
 * password. CreateChildControls first checks that the current user belongs to the built-in
 * directory, either directly or as a built-in user handed on by another directory, and otherwise
 * shows only an error. Server validators check the current password against the directory the user
 * signed in with and check that the confirmation matches. The button's click handler runs only
 * when every validator passed, then writes the new password and closes the modal.
 */
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Extensibility.UserDirectories;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltIn
{
    [ModalPage]
    [PageTitle("Change Password")]
    [CanonicalUrl("/administration/security/built-in/change-password")]
    internal sealed class ChangePasswordPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ChangePasswordPage>();
        }

        /// <summary>
        /// Left empty, so this interface check never rejects a request; the directory check in
        /// CreateChildControls decides what the page shows.
        /// </summary>
        void IPrivilegesValidator.ValidatePrivileges()
        {
        }

        protected override void CreateChildControls()
        {
            bool valid = false;
            if (WebUserContext.IsAvailable)
            {
                if (WebUserContext.CurrentUserDirectory is BuiltInDirectory)
                    valid = true;
                else if (WebUserContext.UserInfo is BuiltInDirectory.BuiltInUser) // a hybrid directory hands on the built-in directory's own users
                    valid = true;
            }
            if (!valid)
            {
                this.MainContent.Add(
                    InfoBox.Error(
                        new P("You can only change your password while logged in and when using the built-in user directory.")
                    )
                );
                // Returning here leaves the error as the page's only content, so no form or button
                // is built for users outside the built-in directory.
                return;
            }

            var userName = WebUserContext.UserInfo.Name;
            // Shown disabled so the user can see which account will change; the name used for
            // validating and saving comes from the user context, not from this box.
            var txtUserName = new ValidatingTextBox { Required = true, MaxLength = 250, Text = userName, Enabled = false };
            var txtCurrentPassword = new ValidatingTextBox
            {
                Required = true,
                TextMode = TextBoxMode.Password,
                ValidatorText = "invalid current password"
            };
            // Valid only when the directory returns a user for this name and typed password; a
            // null result, as for a wrong password, fails the whole form.
            txtCurrentPassword.ServerValidate += (s, e) => e.IsValid = WebUserContext.CurrentUserDirectory.TryGetAndValidateUser(userName, e.Value) != null; // the directory users sign in with

            var txtNewPassword = new ValidatingTextBox
            {
                Required = true,
                TextMode = TextBoxMode.Password
            };
            var txtConfirmPassword = new ValidatingTextBox
            {
                Required = true,
                TextMode = TextBoxMode.Password,
                ValidatorText = "does not match"
            };
            txtConfirmPassword.ServerValidate += (s, e) => e.IsValid = e.Value == txtNewPassword.Text;

            var btnUpdate = new PostBackButtonLink
            {
                InnerText = "Change Password"
            };
            btnUpdate.Click += (s, e) =>
            {
                // Click still fires after a postback whose validators failed, so without this
                // check a wrong current password or a mismatched confirmation would still reach
                // SetPassword.
                if (!this.IsValid)
                    return;

                BuiltInDirectory.SetPassword(WebUserContext.UserInfo.Name, txtNewPassword.Text);
                this.CloseModalWindow();
            };

            this.MainContent.Add(
                new SlimFormField("User name:", txtUserName),
                new SlimFormField("Current password:", txtCurrentPassword),
                new SlimFormField("New password:", txtNewPassword),
                new SlimFormField("Confirm password:", txtConfirmPassword),
                new ActionButtonContainer(btnUpdate, new CloseModalButtonLink())
            );
        }
    }
}
