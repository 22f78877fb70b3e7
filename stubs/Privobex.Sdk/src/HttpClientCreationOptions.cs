// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex;

/// <summary>How the product's HTTP client is made.</summary>
public sealed class HttpClientCreationOptions
{
    public bool IgnoreServerCertificateErrors { get; set; }
}
