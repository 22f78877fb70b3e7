using Privobex.Installer;

namespace Privobex.BuildMaster.Setup
{
    /// <summary>
    /// Installer arguments for the server, set by the installer's pages or by /Name=value arguments.
    /// </summary>
    public sealed class BuildMasterInstallerOptions : InstallationOptionsBase
    {
        [InstallerArgument]
        public BuildMasterEdition Edition { get; set; }
        [InstallerArgument(HideFromLog = true)]
        public string LicenseKey { get; set; }
        [InstallerArgument]
        public string EmailAddress { get; set; }
        [InstallerArgument]
        public string FullName { get; set; }

        [InstallerArgument]
        public bool InstallSqlExpress { get; set; }
        [InstallerArgument(HideFromLog = true)]
        public string ConnectionString { get; set; }
        [InstallerArgument]
        public bool BackupDatabase { get; set; }
        [InstallerArgument]
        public string DatabaseBackupPath { get; set; }
        [InstallerArgument(HideFromLog = true)]
        public string EncryptionKey { get; set; }

        [InstallerArgument]
        public string WebAppPath { get; set; }
        [InstallerArgument]
        public string ServicePath { get; set; }
        [InstallerArgument]
        public string ExtensionsPath { get; set; }
        [InstallerArgument]
        public string ArtifactsPath { get; set; }
        [InstallerArgument]
        public string ServiceTempPath { get; set; }
        [InstallerArgument]
        public string WebTempPath { get; set; }

        [InstallerArgument]
        public string WebAppUserAccount { get; set; }
        [InstallerArgument(HideFromLog = true)]
        public string WebAppUserAccountPassword { get; set; }
        [InstallerArgument]
        public string ServiceUserAccount { get; set; }
        [InstallerArgument(HideFromLog = true)]
        public string ServiceUserAccountPassword { get; set; }

        /// <summary>The web application is served by IIS when true, else by the integrated web server.</summary>
        [InstallerArgument]
        public bool ConfigureIIS { get; set; }
        [InstallerArgument]
        public bool UseIntegratedWebServer { get; set; }
        [InstallerArgument]
        public int Port { get; set; }
        [InstallerArgument]
        public string[] WebServerPrefixes { get; set; }
    }
}
