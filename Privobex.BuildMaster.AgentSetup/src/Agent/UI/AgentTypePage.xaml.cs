/*
 * Records the agent type picked on this installer page by setting it on the shared installer
 * options when either button is checked.
 */
using System.Windows;
using System.Windows.Controls;
using Privobex.Installer.UI;

namespace Privobex.BuildMaster.Setup.Agent.UI
{
    public partial class AgentTypePage : InstallerPageBase
    {
        public AgentTypePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast requires the page's options to be AgentInstallerOptions; any other options type
        /// throws InvalidCastException.
        /// </summary>
        private void btnSelfHosted_Checked(object sender, RoutedEventArgs e)
        {
            ((AgentInstallerOptions)this.InstallationOptions).AgentType = AgentType.TCP;
        }
        private void btnIISHosted_Checked(object sender, RoutedEventArgs e)
        {
            ((AgentInstallerOptions)this.InstallationOptions).AgentType = AgentType.IIS;
        }
    }
}
