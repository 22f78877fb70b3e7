// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Operations;

/// <summary>The kinds of package a build can have attached.</summary>
public enum AttachedPackageType
{
    Universal,
    NuGet,
    Npm,
    PyPi,
    Maven,
    ProGet,
    UniversalPackage = Universal
}
