// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>A loaded (or failed) extension: its assembly and the components found in it.</summary>
public sealed class PrivobexExtension
{
    private readonly List<ExtensionComponent> components = [];

    internal PrivobexExtension(string name, string path, Assembly assembly, ExtensionLoadResult loadResult)
    {
        this.Name = name;
        this.Path = path;
        this.Assembly = assembly;
        this.LoadResult = loadResult;
    }

    public string Name { get; }
    public string Path { get; }
    public Assembly Assembly { get; }
    public ExtensionLoadResult LoadResult { get; }
    public Version Version => this.LoadResult.Version ?? this.Assembly?.GetName().Version;
    public string Description => this.Assembly?.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
    public string IconUrl => null;
    public IReadOnlyList<ExtensionComponent> AllComponents => this.components;

    internal void Add(ExtensionComponent component) => this.components.Add(component);

    public override string ToString() => this.Name;
}
