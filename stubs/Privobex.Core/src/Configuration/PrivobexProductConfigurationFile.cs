// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Globalization;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

namespace Privobex.Configuration
{
    /// <summary>
    /// A product's shared configuration file: an XML root with one element per setting (ConnectionString,
    /// PostgresConnectionString[@Enabled], WebServerEnabled, WebServerUrls as ';'-separated text, WebServerCertificate
    /// with one attribute per certificate setting, IntegratedAuthenticationEnabled, UseHttpsRedirection,
    /// EnableRequestLogging, RequestLoggingDirectory, EncryptionKey). Saving keeps elements it does not know.
    /// </summary>
    public sealed class PrivobexProductConfigurationFile
    {
        private readonly XDocument document;

        public PrivobexProductConfigurationFile() => this.document = new XDocument(new XElement("PrivobexProductConfiguration"));

        private PrivobexProductConfigurationFile(XDocument document)
        {
            this.document = document;
            var root = document.Root;
            string text(string name) => (string)root.Element(name);
            bool? flag(string name) => bool.TryParse(text(name), out var b) ? b : null;

            this.ConnectionString = text(nameof(ConnectionString));
            this.PostgresConnectionString = text(nameof(PostgresConnectionString));
            this.PostgresEnabled = bool.TryParse((string)root.Element(nameof(PostgresConnectionString))?.Attribute("Enabled"), out var pg) ? pg : null;
            this.WebServerEnabled = flag(nameof(WebServerEnabled)) ?? false;
            this.WebServerUrls = text(nameof(WebServerUrls))?.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(u => u.Trim()).ToArray();
            this.IntegratedAuthenticationEnabled = flag(nameof(IntegratedAuthenticationEnabled));
            this.UseHttpsRedirection = flag(nameof(UseHttpsRedirection));
            this.EnableRequestLogging = flag(nameof(EnableRequestLogging));
            this.RequestLoggingDirectory = text(nameof(RequestLoggingDirectory));
            this.EncryptionKey = text(nameof(EncryptionKey)) is string key ? new System.Net.NetworkCredential(string.Empty, key).SecurePassword : null;

            var cert = root.Element(nameof(WebServerCertificate));
            if (cert != null)
            {
                this.WebServerCertificate = new PrivobexProductCertificateConfiguration
                {
                    CertFile = (string)cert.Attribute("CertFile"),
                    KeyFile = (string)cert.Attribute("KeyFile"),
                    Password = (string)cert.Attribute("Password"),
                    Thumbprint = (string)cert.Attribute("Thumbprint"),
                    Subject = (string)cert.Attribute("Subject"),
                    Store = (string)cert.Attribute("Store") ?? "My",
                    Location = Enum.TryParse((string)cert.Attribute("Location"), true, out StoreLocation location) ? location : StoreLocation.LocalMachine,
                    AllowInvalid = (bool?)cert.Attribute("AllowInvalid") ?? false
                };
            }
        }

        public string ConnectionString { get; set; }
        public string PostgresConnectionString { get; set; }
        /// <summary>The Enabled attribute of PostgresConnectionString; null when it is not there.</summary>
        public bool? PostgresEnabled { get; set; }
        public bool WebServerEnabled { get; set; }
        public string[] WebServerUrls { get; set; }
        public PrivobexProductCertificateConfiguration WebServerCertificate { get; set; }
        public bool? IntegratedAuthenticationEnabled { get; set; }
        public bool? UseHttpsRedirection { get; set; }
        public bool? EnableRequestLogging { get; set; }
        public string RequestLoggingDirectory { get; set; }
        public SecureString EncryptionKey { get; set; }

        /// <summary>The file at the path, or null when there is none.</summary>
        public static PrivobexProductConfigurationFile Load(string path) => File.Exists(path) ? new PrivobexProductConfigurationFile(XDocument.Load(path)) : null;

        public void Save(string path)
        {
            var root = this.document.Root;
            void set(string name, object value)
            {
                root.Element(name)?.Remove();
                if (value != null)
                    root.Add(new XElement(name, value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture)));
            }

            var pgEnabled = (string)root.Element(nameof(PostgresConnectionString))?.Attribute("Enabled");
            set(nameof(ConnectionString), this.ConnectionString);
            set(nameof(PostgresConnectionString), this.PostgresConnectionString);
            root.Element(nameof(PostgresConnectionString))?.SetAttributeValue("Enabled", this.PostgresEnabled?.ToString().ToLowerInvariant() ?? pgEnabled);
            set(nameof(WebServerEnabled), this.WebServerEnabled);
            set(nameof(WebServerUrls), this.WebServerUrls == null ? null : string.Join(";", this.WebServerUrls));
            set(nameof(IntegratedAuthenticationEnabled), this.IntegratedAuthenticationEnabled);
            set(nameof(UseHttpsRedirection), this.UseHttpsRedirection);
            set(nameof(EnableRequestLogging), this.EnableRequestLogging);
            set(nameof(RequestLoggingDirectory), this.RequestLoggingDirectory);
            set(nameof(EncryptionKey), this.EncryptionKey == null ? null : AH.Unprotect(this.EncryptionKey));
            root.Element(nameof(WebServerCertificate))?.Remove();
            var c = this.WebServerCertificate;
            if (c != null)
            {
                XAttribute attr(string name, object value) => value == null ? null : new XAttribute(name, value);
                root.Add(new XElement(nameof(WebServerCertificate),
                    attr("CertFile", c.CertFile), attr("KeyFile", c.KeyFile), attr("Password", c.Password), attr("Thumbprint", c.Thumbprint),
                    attr("Subject", c.Subject), attr("Store", c.Store), attr("Location", c.Location), attr("AllowInvalid", c.AllowInvalid)));
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            this.document.Save(path);
        }
    }
}
