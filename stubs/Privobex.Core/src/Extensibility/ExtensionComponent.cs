// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.ComponentModel;
using System.Reflection;

namespace Privobex.Extensibility;

/// <summary>A component type found in an extension, with the extensible base type it derives from.</summary>
public sealed class ExtensionComponent
{
    internal ExtensionComponent(PrivobexExtension extension, Type componentType, Type componentBaseType)
    {
        this.Extension = extension;
        this.ComponentType = componentType;
        this.ComponentBaseType = componentBaseType;
    }

    public PrivobexExtension Extension { get; }
    public Type ComponentType { get; }
    public Type ComponentBaseType { get; }
    public string ExtensionAssemblyName => this.ComponentType.Assembly.GetName().Name;
    public string ExtensionName => this.Extension?.Name;
    /// <summary>Whether the extension that holds the component is loaded.</summary>
    public bool IsInstalled => this.Extension?.Assembly != null;
    /// <summary>"Full.Type.Name,AssemblyName" (the simple assembly name, so it resolves after an upgrade).</summary>
    public string ComponentTypeNameAndAssembly => this.ComponentType.FullName + "," + this.ExtensionAssemblyName;
    /// <summary>The [DisplayName], else the type name.</summary>
    public string Name => this.ComponentType.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? this.ComponentType.Name;
    public string ComponentTypeName => this.ComponentType.Name;
    public string Description => this.ComponentType.GetCustomAttribute<DescriptionAttribute>()?.Description;
    /// <summary>The tags of the type's [Tag] attributes, each once.</summary>
    public string[] Tags => this.ComponentType.GetCustomAttributes<Privobex.Documentation.TagAttribute>().SelectMany(t => t.Tags).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();

    /// <summary>The interfaces the component type implements.</summary>
    public Type[] ImplementedInterfaces => this.ComponentType.GetInterfaces();
    /// <summary>The path of the extension's logo on the extension gallery (relative to its integration URL).</summary>
    public string ExtensionLogoRelativeUrl => "/extensions/" + Uri.EscapeDataString(this.ExtensionName ?? this.ExtensionAssemblyName) + "/logo";

    public override string ToString() => this.Name;
}
