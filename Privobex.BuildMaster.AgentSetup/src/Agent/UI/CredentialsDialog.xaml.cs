/*
 * Modal window that collects a user name and password and returns them as a NetworkCredential, or
 * null when closed without OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Net;
using System.Security;
using System.Windows.Media.Animation;

namespace Privobex.BuildMaster.Setup.Agent.UI
{
    public partial class CredentialsDialog : Window
    {
        private NetworkCredential credentials;

        public CredentialsDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Blocks until the window closes; credentials is set only by the OK handler, so any other
        /// close returns null.
        /// </summary>
        public static NetworkCredential PromptForCredentials()
        {
            var dialog = new CredentialsDialog();
            dialog.ShowDialog();
            return dialog.credentials;
        }

        private void UserNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // OK is usable only while the user name has non-whitespace text; the password may be
            // empty.
            this.btnOK.IsEnabled = !string.IsNullOrWhiteSpace(this.txtUserName.Text);
        }
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window, which unblocks ShowDialog.
            this.credentials = new NetworkCredential(this.txtUserName.Text, this.txtPassword.SecurePassword);
            this.DialogResult = true;
        }
    }
}
