// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Operations;

/// <summary>Points the reference documentation of a component to a related one.</summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class SeeAlsoAttribute : Attribute
{
    public SeeAlsoAttribute(Type type) => this.Type = type ?? throw new ArgumentNullException(nameof(type));
    public Type Type { get; }
    /// <summary>How the other component differs, shown beside the link.</summary>
    public string Comments { get; set; }
}
