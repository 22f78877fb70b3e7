// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>A package's compliance as the server analysed it.</summary>
public sealed class PackageCompliance
{
    public string Result { get; set; }
    public string Detail { get; set; }
}
