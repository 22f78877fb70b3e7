// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.DependencyScan;

/// <summary>A project and the packages it depends on.</summary>
public sealed class ScannedProject
{
    public ScannedProject(string name, IEnumerable<DependencyPackage> dependencies)
    {
        this.Name = name;
        this.Dependencies = (dependencies ?? []).ToList();
    }

    public string Name { get; }
    public IReadOnlyList<DependencyPackage> Dependencies { get; }
}
