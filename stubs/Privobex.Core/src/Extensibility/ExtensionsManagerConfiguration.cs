// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>Where a product's extensions are and which component types it knows.</summary>
public sealed class ExtensionsManagerConfiguration
{
    /// <summary>The product's core assembly (extensions may reference it).</summary>
    public Assembly Core { get; set; }
    /// <summary>Assemblies every extension shares with the product rather than loading its own copy.</summary>
    public string[] RedirectedAssemblyNames { get; set; } = [];
    public string ExtensionsPath { get; set; }
    public string ExtensionsTempPath { get; set; }
    public string BuiltInExtensionsPath { get; set; }
    /// <summary>Package file extensions, such as ".upack".</summary>
    public string[] FileExtensions { get; set; } = [];
    public Version MinimumExtensionVersion { get; set; }
    /// <summary>Components for which this returns false are left out.</summary>
    public Func<ExtensionComponent, bool> ComponentFilter { get; set; }
    /// <summary>The base types of components (operations, functions, agents, ...).</summary>
    public Type[] ExtensibleTypes { get; set; } = [];
}
