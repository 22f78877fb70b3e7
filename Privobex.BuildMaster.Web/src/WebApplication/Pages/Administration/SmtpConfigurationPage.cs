/*
 * Edits the SMTP settings in BuildMasterConfig.Smtp from a modal form. Both buttons first require
 * page validation: a from address and host are required, and the port must be an integer. Send
 * Test Email builds a BuildMasterSmtpClient and a message from the current form values without
 * saving them, and shows any failure in an error box. Save Changes writes the form values to the
 * config, invalidates the config cache and closes the modal.
 */
using System;
using System.Net.Mail;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using Privobex.Security;

using Div = Privobex.Web.Controls.SimpleHtml.Div;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration
{
    [ModalPage]
    [CanonicalUrl("/administration/smtp")]
    [PageTitle("SMTP Configuration")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemSettings)]
    internal sealed class SmtpConfigurationPage : BuildMasterSimplePage
    {
        protected override void CreateChildControls()
        {
            // Hidden until the test handler catches an error.
            var ctlError = new InfoBox
            {
                BoxType = InfoBoxType.Error,
                Visible = false
            };

            // Required. Together with the host box, an empty value makes IsValid false and stops
            // both handlers.
            var txtEmailFromAddress = new ValidatingTextBox
            {
                Required = true,
                Text = BuildMasterConfig.Smtp.FromAddress
            };

            var txtServerName = new ValidatingTextBox
            {
                Required = true,
                Text = BuildMasterConfig.Smtp.Host
            };

            // Integer validation. Both handlers still fall back to port 25 when parsing yields no
            // value.
            var txtServerPort = new ValidatingTextBox
            {
                Width = 75,
                Type = ValidationDataType.Integer,
                Text = BuildMasterConfig.Smtp.Port.ToString()
            };

            var chkEnableSSL = new SimpleCheckBox
            {
                Checked = BuildMasterConfig.Smtp.SslEnabled,
                Text = "Use SSL/TLS"
            };

            var txtEmailUser = new ValidatingTextBox
            {
                Text = BuildMasterConfig.Smtp.UserName
            };

            var txtEmailPassword = new PasswordTextBox
            {
                Text = BuildMasterConfig.Smtp.Password,
            };

            // Not required, so a blank recipient passes page validation and is checked inside the
            // test handler instead.
            var txtToEmail = new ValidatingTextBox();

            var btnSendEmail = new PostBackButtonLink
            {
                InnerText = "Send Test Email",
                Class = "button solid blue"
            };
            btnSendEmail.Click += (s, e) =>
            {
                if (!this.IsValid)
                    return;

                // Cleared at the start of each attempt, so only a new failure shows the box.
                ctlError.Visible = false;

                try
                {
                    // Thrown into the catch below, so a blank address is reported in the same
                    // error box as send failures.
                    if (string.IsNullOrWhiteSpace(txtToEmail.Text))
                        throw new InvalidOperationException("Test Email address cannot be blank. Please enter an email address to send the test email to.");

                    var smtp = new BuildMasterSmtpClient(
                        txtServerName.Text,
                        AH.ParseInt(txtServerPort.Text) ?? 25,
                        txtEmailUser.Text,
                        txtEmailPassword.Text,
                        chkEnableSSL.Checked
                    );
                    
                    // MailAddress throws FormatException for a malformed address, and that error
                    // is shown through the same catch.
                    var message = new MailMessage
                    {
                        From = new MailAddress(txtEmailFromAddress.Text)
                    };
                    message.To.Add(new MailAddress(txtToEmail.Text));
                    message.Subject = "BuildMaster Test Email";
                    // The timestamp is the server's local time.
                    message.Body = "BuildMaster Test Email sent " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss");

                    smtp.Send(message);
                }
                catch (Exception ex)
                {
                    ctlError.Visible = true;
                    ctlError.Controls.Add(new LiteralHtml("Error sending email: " + ex.Message, true));
                }
            };

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Save Changes",
                Class = "button solid blue"
            };
            btnSave.Click += (s, e) =>
            {
                // Nothing is saved when validation fails.
                if (!this.IsValid)
                    return;

                BuildMasterConfig.Smtp.Host = txtServerName.Text;
                BuildMasterConfig.Smtp.FromAddress = txtEmailFromAddress.Text;
                // Same fallback as the test handler: no parsed value gives port 25.
                BuildMasterConfig.Smtp.Port = AH.ParseInt(txtServerPort.Text) ?? 25;
                BuildMasterConfig.Smtp.UserName = txtEmailUser.Text;
                BuildMasterConfig.Smtp.Password = txtEmailPassword.Text;
                BuildMasterConfig.Smtp.SslEnabled = chkEnableSSL.Checked;

                // Runs only after all six SMTP fields are assigned.
                BuildMasterConfig.InvalidateCache();

                this.CloseModalWindow(false);
            };

            this.MainContent.Add(
                ctlError,
                new SlimFormField("From address:", txtEmailFromAddress),
                new SlimFormField("Host:", txtServerName),
                new SlimFormField("Port:", txtServerPort, chkEnableSSL) { HelpText = "The default SMTP ports are 25 for unsecured connections and 587 for SSL/TLS connections" },
                new SlimFormField("SMTP user name:", txtEmailUser),
                new SlimFormField("SMTP password:", txtEmailPassword),
                new SlimFormField("Test email address:",
                    new Div(txtToEmail, new ActionButtonContainer(btnSendEmail))
                ),
                new ActionButtonContainer(btnSave, new CloseModalButtonLink())
            );
        }

        public static string BuildUrl()
        {
            return BuildUrlBase<SmtpConfigurationPage>();
        }
    }
}
