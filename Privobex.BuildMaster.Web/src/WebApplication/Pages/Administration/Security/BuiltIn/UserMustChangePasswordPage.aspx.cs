/*
 * Shows a modal form that asks a user flagged to change their password for a new one, entered
 * twice. The form does not store the password itself: once both entries are present and match, it
 * closes the modal and hands the value to the opening page as the password argument.
 */
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.Extensions.UserDirectories;
using Privobex.BuildMaster.Extensibility.UserDirectories;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Security.BuiltIn
{
    /// <summary>
    /// Password entry form for when the UserMustChangePassword flag is set on a user account.
    /// </summary>
    [PageTitle("Change Password")]
    [ModalPage(Width = 640, Height = 384)]
    [CanonicalUrl("/administration/security/built-in/change-password-login")]
    internal sealed class UserMustChangePasswordPage : BuildMasterPage
    {
        public static string BuildUrl()
        {
            return BuildBaseUrl<UserMustChangePasswordPage>();
        }

        protected override void CreateChildControls()
        {
            var txtPassword1 = new ValidatingTextBox { ID = "txtPassword1", Required = true, TextMode = System.Web.UI.WebControls.TextBoxMode.Password };
            var txtPassword2 = new ValidatingTextBox { ID = "txtPassword2", Required = true, ValidatorText = "does not match", TextMode = System.Web.UI.WebControls.TextBoxMode.Password };
            // Compares exactly with the first box's text, case and whitespace included, so any
            // difference fails with "does not match".
            txtPassword2.ServerValidate += (s, e) => e.IsValid = e.Value == txtPassword1.Text;

            var btnSetPassword = new PostBackButtonLink { InnerText = "Set Password" };
            btnSetPassword.Click += (s, e) =>
            {
                // Click still fires after failed validation, so this stops an empty or mismatched
                // password from being passed back to the opener.
                if (!this.IsValid)
                    return;
                // The anonymous object's password property is the only data passed back to the
                // page that opened the modal.
                this.CloseModalWindowWithArgs(new { password = txtPassword1.Text });
            };

            this.MainContent.Add(
                new InfoBox(InfoBoxType.Information, new P("An administrator has required that you change your password. Please enter a new password to continue.")),
                new SlimFormField("New password:", txtPassword1),
                new SlimFormField("Confirm new password:", txtPassword2),
                new ActionButtonContainer(btnSetPassword, new CloseModalButtonLink())
                );
        }
    }
}
