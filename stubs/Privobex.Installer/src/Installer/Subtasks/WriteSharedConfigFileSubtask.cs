// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.Net;
using Privobex.Configuration;
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Writes a product's shared configuration file: its database connection string, whether its integrated web
    /// server is on and at which URLs, and its encryption key. Other settings already in the file stay.
    /// </summary>
    public sealed class WriteSharedConfigFileSubtask : InstallationSubtask
    {
        public string FileName { get; set; }
        public string ConnectionString { get; set; }
        public bool WebServerEnabled { get; set; }
        public string EncryptionKey { get; set; }
        public string[] WebServerUrls { get; set; }

        protected override void Execute()
        {
            this.Log(MessageLevel.Debug, $"Writing shared configuration to {this.FileName}...");
            var file = PrivobexProductConfigurationFile.Load(this.FileName) ?? new PrivobexProductConfigurationFile();
            file.ConnectionString = this.ConnectionString;
            file.WebServerEnabled = this.WebServerEnabled;
            file.WebServerUrls = this.WebServerUrls;
            if (!string.IsNullOrEmpty(this.EncryptionKey))
                file.EncryptionKey = new NetworkCredential(string.Empty, this.EncryptionKey).SecurePassword;
            file.Save(this.FileName);
        }
    }
}
