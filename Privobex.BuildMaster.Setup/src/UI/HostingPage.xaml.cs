/*
 * Code-behind for the hosting page, with a static check of whether IIS with ASP.NET is present.
 * The check looks at DISM features first, then registry keys, then an IIS query.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Shapes;
using Privobex.BuildMaster.Setup.Properties;
using Privobex.Installer;
using Privobex.Installer.Configuration;
using Privobex.Installer.UI;
using Microsoft.Win32;

namespace Privobex.BuildMaster.Setup.UI
{
    public partial class HostingPage : InstallerPageBase
    {
        public static readonly AsyncInit<bool> IsASPNETInstalled = new AsyncInit<bool>(GetIsASPNETInstalled);
        public HostingPage()
        {
            this.InitializeComponent();
        }

        private static async Task<bool> GetIsASPNETInstalled()
        {
            if (Dism.IsAvailable)
            {
                var features = await Dism.GetInstalledFeaturesAsync().ConfigureAwait(false);
                // A DISM match needs the web server and management tools plus either ASP.NET
                // feature. A non-match does not return false; the registry checks still run, so
                // IIS-WebServer with IIS-ASPNET45 but no management tools falls through.
                if (features.IsSupersetOf(new[] { "IIS-WebServer", "IIS-WebServerManagementTools" }) && (features.Contains("IIS-ASPNET") || features.Contains("IIS-ASPNET45")))
                {
                    return true;
                }
            }

            using (var iisKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp", false))
            {
                if (iisKey == null || iisKey.GetValue("MajorVersion") == null)
                {
                    // Internet Information Services is not installed
                    return false;
                }
            }

            using (var aspnetKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\InetStp\Components", false))
            {
                // Without the IIS ASPNET component value, the ASP.NET 4.0.30319.0 Path value alone
                // decides the result.
                if (aspnetKey == null || aspnetKey.GetValue("ASPNET") == null)
                {
                    using (var aspnetKey2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\ASP.NET\4.0.30319.0", false))
                    {
                        if (aspnetKey2 != null && aspnetKey2.GetValue("Path") != null)
                        {
                            // looks like ASP.NET is installed
                            return true;
                        }
                    }

                    // looks like ISAPI/ASP.NET is not installed which means that BuildMaster cannot run
                    return false;
                }
            }

            // Only reached when IIS and its ASPNET component are both registered. The returned
            // conflicting site on port 80 is not used, and only whether the query throws decides
            // the result.
            try
            {
                IIS.Current.GetConflictingSite(80);
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
