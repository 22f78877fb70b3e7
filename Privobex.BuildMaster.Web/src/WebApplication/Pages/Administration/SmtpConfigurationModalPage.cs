/*
 * Provides a modal page for editing the outgoing mail settings kept in configuration and for
 * sending a test message with them. Every field is prefilled from the current configuration when
 * the controls are built. The Send handler builds a mail client from the values now in the form,
 * so unsaved edits can be tried before saving, and it reports any failure in the error box. The
 * Save handler writes every field back to configuration and closes the modal window. Both handlers
 * do nothing while page validation fails.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Mail;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [Tag("email")]
    [ModalPage]
    [PageTitle("SMTP Configuration")]
    [CanonicalUrl("/administration/smtp")]
    [SecuredTaskRequired(Privobex.Security.BuildMasterSecuredTask.ManageSystemSettings)]
    internal sealed class SmtpConfigurationModalPage : CanonicalPageBase
    {
        public SmtpConfigurationModalPage()
        {
        }
        public override ResourceVersion TargetClientResourceVersion => PrivobexLibCR.Versions.jq161;

        public static string BuildUrl() => BuildBaseUrl<SmtpConfigurationModalPage>();

        protected override void CreateChildControls()
        {
            var ctlError = new InfoBox
            {
                BoxType = InfoBox.InfoBoxTypes.Error,
                Visible = false
            };

            var txtEmailFromAddress = new ValidatingTextBox
            {
                Required = true,
                Width = new Unit(250),
                Text = CoreExConfig.EmailFromAddress
            };

            var txtServerName = new ValidatingTextBox
            {
                Required = true,
                Width = new Unit(250),
                Text = CoreExConfig.MailServerName
            };

            // Only integer text passes validation, and the field is not Required.
            var txtServerPort = new ValidatingTextBox
            {
                Width = new Unit(50),
                Type = ValidationDataType.Integer,
                Text = CoreExConfig.MailServerPort.ToString()
            };

            CheckBox chkEnableSSL = new CheckBox
            {
                Checked = CoreExConfig.MailServerEnableSSL,
                Text = "Use SSL/TLS"
            };

            var txtEmailUser = new ValidatingTextBox
            {
                Width = new Unit(250),
                Text = CoreExConfig.MailServerUser
            };

            var txtEmailPassword = new PasswordTextBox
            {
                Width = new Unit(220),
                Text = CoreExConfig.MailServerPassword
            };

            // This box is not Required, so leaving it blank does not fail the page validation that
            // Save checks. The Send handler tests for a blank value itself instead.
            var txtToEmail = new ValidatingTextBox
            {
                Width = new Unit(250)
            };

            var btnTestEmail = new Button
            {
                Text = "Send",
                CssClass = "buttonMinor"
            };
            btnTestEmail.Click += (a, b) =>
            {
                // Returns early when any validator on the page fails, for example a blank From
                // address or server name, since those boxes are Required.
                if (!this.IsValid)
                    return;

                // Clears the error from a previous attempt before trying again.
                ctlError.Visible = false;

                try
                {
                    // Throwing here sends a blank test address to the same catch block, and the
                    // same error box, as a failed send.
                    if (string.IsNullOrWhiteSpace(txtToEmail.Text))
                        throw new InvalidOperationException("Test Email address cannot be blank. Please enter an email address to send the test email to.");

                    string smtpServer = txtServerName.Text;
                    // Uses the unsaved form values, not configuration. When ParseN yields null,
                    // port 25 is used.
                    var smtpClient = new BuildMasterSmtpClient(
                      smtpServer,
                      Privobex.BuildMaster.Util.Int.ParseN(txtServerPort.Text) ?? 25,
                      txtEmailUser.Text,
                      txtEmailPassword.Text,
                      chkEnableSSL.Checked
                    );

                    // MailAddress throws FormatException on a malformed address, which also ends
                    // up in the catch block. The timestamp in the body uses the server's local
                    // time.
                    var mailmessge = new MailMessage
                    {
                        From = new MailAddress(txtEmailFromAddress.Text),
                        Subject = "BuildMaster Test Email",
                        Body = "BuildMaster Test Email sent " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss")
                    };
                    mailmessge.To.Add(new MailAddress(txtToEmail.Text));

                    smtpClient.Send(mailmessge);
                }
                catch (Exception ex)
                {
                    // Only the exception's Message is shown; the stack trace and inner exceptions
                    // are not.
                    ctlError.Visible = true;
                    ctlError.Add("Error sending email: {0}", new object[] { ex.Message });
                }
            };

            var btnSave = new Button { Text = "Save Changes", CssClass = "button" };
            btnSave.Click += (a, b) =>
            {
                if (!this.IsValid)
                    return;

                // Saves all six settings exactly as entered, blank user and password included.
                CoreExConfig.MailServerName = txtServerName.Text;
                CoreExConfig.EmailFromAddress = txtEmailFromAddress.Text;
                // The parsed number is what gets stored, not the text. If ParseN yields null, 25
                // is saved, matching the fallback used by the test send.
                CoreExConfig.MailServerPort = Privobex.BuildMaster.Util.Int.ParseN(txtServerPort.Text) ?? 25;
                CoreExConfig.MailServerUser = txtEmailUser.Text;
                CoreExConfig.MailServerPassword = txtEmailPassword.Text;
                CoreExConfig.MailServerEnableSSL = chkEnableSSL.Checked;
                this.CloseModalWindow(false);
            };

            this.MainContent.Add(
                new PageHeading
                {
                    Description = "The options below affect settings used for email notifications and alerts dispatched from BuildMaster."
                },
                ctlError,
                new FormFieldGroup("From Address", "The email address that will appear in the \"from\" section of dispatched emails.  For example, \"alerts@companyname.com\".",
                    false,
                    new StandardFormField("From:", txtEmailFromAddress)
                ),
                new FormFieldGroup("SMTP Server", "An outgoing mail server that supports SMTP.",
                    false,
                    new StandardFormField("Server:", txtServerName)
                ),
                new FormFieldGroup("SMTP Options",
                    "Enter the outgoing mail server port (default is 25 for unsecured connections, 587 for SSL/TLS connections)<br /><br />"
                    + "If your SMTP server requires authentication to send outgoing email, enter the account name to use. Otherwise, BuildMaster will attempt to login to the mail server anonymously.<br /><br />"
                    + "If your SMTP server requires authentication to send outgoing email, enter the password here.",
                    false,
                    new StandardFormField("Port:", txtServerPort, chkEnableSSL),
                    new StandardFormField("SMTP User:", txtEmailUser),
                    new StandardFormField("SMTP Password:", txtEmailPassword)
                ),
                new FormFieldGroup("Send Test Message", "Send a test message using the settings in the textboxes above.",
                    true,
                    new StandardFormField("Test Email:", txtToEmail, new LiteralControl(" &nbsp;&nbsp; "), btnTestEmail)
                ),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }
    }
}
