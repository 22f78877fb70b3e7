// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.Diagnostics;

namespace Privobex.Installer.Configuration
{
    /// <summary>The machine's IIS, configured through its appcmd.exe.</summary>
    public sealed class IIS
    {
        private IIS()
        {
        }

        public static IIS Current { get; } = new IIS();

        /// <summary>Puts the site's application pool on .NET 4.0 with the integrated pipeline, which the web application needs.</summary>
        public void UpdateWebSiteConfiguration(string siteName)
        {
            var appPool = this.AppCmd("list", "app", siteName + "/", "/text:applicationPool").Trim();
            this.AppCmd("set", "apppool", appPool, "/managedRuntimeVersion:v4.0", "/managedPipelineMode:Integrated");
        }

        /// <summary>Creates (or replaces) the application pool, running as the account, and the site serving the folder on the port.</summary>
        internal void ConfigureSite(string appPool, string userName, string password, string siteName, string sitePath, int port)
        {
            this.AppCmd("delete", "site", siteName, null);
            this.AppCmd("delete", "apppool", appPool, null);
            this.AppCmd("add", "apppool", "/name:" + appPool, "/managedRuntimeVersion:v4.0", "/managedPipelineMode:Integrated");
            var identity = userName switch
            {
                "LocalSystem" or "NetworkService" or "LocalService" => new[] { "/processModel.identityType:" + userName },
                _ => new[] { "/processModel.identityType:SpecificUser", "/processModel.userName:" + userName, "/processModel.password:" + password }
            };
            this.AppCmd(new[] { "set", "apppool", appPool }.Concat(identity).ToArray());
            this.AppCmd("add", "site", "/name:" + siteName, "/physicalPath:" + sitePath, $"/bindings:http/*:{port}:");
            this.AppCmd("set", "app", siteName + "/", "/applicationPool:" + appPool);
        }

        internal void StartAppPool(string appPool) => this.AppCmd("start", "apppool", appPool);
        internal void StopAppPool(string appPool) => this.AppCmd("stop", "apppool", appPool);

        /// <summary>Runs appcmd.exe; a null last argument lets it fail (an object that is not there).</summary>
        private string AppCmd(params string[] args)
        {
            bool mayFail = args[args.Length - 1] == null;
            var appcmd = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "inetsrv", "appcmd.exe");
            var arguments = string.Join(" ", args.Where(a => a != null).Select(a => "\"" + a + "\""));
            using (var process = Process.Start(new ProcessStartInfo(appcmd, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0 && !mayFail)
                    throw new InvalidOperationException($"appcmd {arguments} exited with code {process.ExitCode}: {output}");
                return output;
            }
        }
    }
}
