/*
 * Code-behind for the edition choice page. Each radio button writes its edition into the installer
 * options, and a static connectivity probe is shared by all instances.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Privobex.Installer;
using Privobex.Installer.UI;

namespace Privobex.BuildMaster.Setup.UI
{
    public partial class EditionsPage : InstallerPageBase
    {
        public static readonly AsyncInit<bool> HasConnectivity = new AsyncInit<bool>(TestConnectivityAsync);
        public EditionsPage()
        {
            this.InitializeComponent();
        }

        private static async Task<bool> TestConnectivityAsync()
        {
            // Any response counts as connected and is disposed at once. Any exception, including
            // an HTTP error status that WebRequest raises as one, counts as offline.
            try
            {
                using (await System.Net.WebRequest.Create("https://connectivity-check.example").GetResponseAsync().ConfigureAwait(false))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Casts the options to BuildMasterInstallerOptions, so any other options type throws here
        /// and in the two handlers below.
        /// </summary>
        private void ExpressRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ((BuildMasterInstallerOptions)this.InstallationOptions).Edition = BuildMasterEdition.Express;
        }

        private void TrialRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ((BuildMasterInstallerOptions)this.InstallationOptions).Edition = BuildMasterEdition.Trial;
        }

        private void LicenseKeyRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ((BuildMasterInstallerOptions)this.InstallationOptions).Edition = BuildMasterEdition.LicenseKey;
        }

    }
}
