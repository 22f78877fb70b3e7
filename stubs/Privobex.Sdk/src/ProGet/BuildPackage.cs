// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.ProGet;

/// <summary>A package used by a build of a project, with its compliance.</summary>
public sealed class BuildPackage
{
    public string PUrl { get; set; }
    public PackageCompliance Compliance { get; set; } = new();
}
