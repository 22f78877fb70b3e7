// Replacement for the maker's Privobex.Installer library: only the members this product calls.
using System.Xml.Linq;
using Privobex.Diagnostics;

namespace Privobex.Installer.Subtasks
{
    /// <summary>
    /// Writes a product's shared configuration file: its database connection string, whether its integrated web
    /// server is on and at which URLs, and its encryption key.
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
            Directory.CreateDirectory(Path.GetDirectoryName(this.FileName));
            new XDocument(
                new XElement(
                    "PrivobexProductConfiguration",
                    new XElement("ConnectionString", this.ConnectionString),
                    new XElement("WebServer", new XAttribute("Enabled", this.WebServerEnabled), new XAttribute("Urls", string.Join(";", this.WebServerUrls ?? new string[0]))),
                    this.EncryptionKey == null ? null : new XElement("EncryptionKey", this.EncryptionKey)
                )
            ).Save(this.FileName);
        }
    }
}
