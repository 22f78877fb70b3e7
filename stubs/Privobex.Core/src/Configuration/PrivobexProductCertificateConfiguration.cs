// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Security.Cryptography.X509Certificates;

namespace Privobex.Configuration
{
    /// <summary>
    /// Where the web server's certificate comes from: a file (with its key file and password), or the
    /// certificate store, by thumbprint or by subject.
    /// </summary>
    public sealed class PrivobexProductCertificateConfiguration
    {
        public string CertFile { get; set; }
        public string KeyFile { get; set; }
        public string Password { get; set; }
        public string Thumbprint { get; set; }
        public string Subject { get; set; }
        public string Store { get; set; } = "My";
        public StoreLocation Location { get; set; } = StoreLocation.LocalMachine;
        public bool AllowInvalid { get; set; }
    }
}
