// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>Limits a component to some products.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
public sealed class AppliesToAttribute : Attribute
{
    public AppliesToAttribute(PrivobexProduct products) => this.Products = products;
    public PrivobexProduct Products { get; }
}
