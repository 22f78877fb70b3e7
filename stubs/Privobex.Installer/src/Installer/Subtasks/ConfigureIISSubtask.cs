// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using Privobex.Diagnostics;
using Privobex.Installer.Configuration;

namespace Privobex.Installer.Subtasks
{
    /// <summary>Creates the IIS application pool and the site that serves a folder on a port.</summary>
    public sealed class ConfigureIISSubtask : InstallationSubtask
    {
        public string AppPool { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SiteName { get; set; }
        public string SitePath { get; set; }
        public int Port { get; set; }

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Creating IIS site {this.SiteName} on port {this.Port} in pool {this.AppPool} ({this.UserName})...");
            IIS.Current.ConfigureSite(this.AppPool, this.UserName, this.Password, this.SiteName, this.SitePath, this.Port);
        }
    }
}
