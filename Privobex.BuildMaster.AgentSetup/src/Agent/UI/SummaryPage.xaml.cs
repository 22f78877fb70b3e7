/*
 * Final installer page whose button starts installation through the page base's Install method.
 */
using System.Windows;
using System.Windows.Controls;
using Privobex.Installer.UI;

namespace Privobex.BuildMaster.Setup.Agent.UI
{
    public partial class SummaryPage : InstallerPageBase
    {
        public SummaryPage()
        {
            this.InitializeComponent();
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            this.Install();
        }
    }
}
