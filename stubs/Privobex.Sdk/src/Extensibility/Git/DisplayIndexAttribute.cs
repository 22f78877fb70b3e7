// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.Git;

/// <summary>Orders a property among the editor's fields.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DisplayIndexAttribute : Attribute
{
    public DisplayIndexAttribute(int index) => this.Index = index;
    public int Index { get; }
}
