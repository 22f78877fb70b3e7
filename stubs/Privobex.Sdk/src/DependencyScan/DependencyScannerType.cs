// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.DependencyScan;

/// <summary>Which kind of project a scanner reads.</summary>
public enum DependencyScannerType
{
    /// <summary>Chosen from the project file's name.</summary>
    Default,
    NuGet,
    Npm,
    PyPI,
    Conda
}
