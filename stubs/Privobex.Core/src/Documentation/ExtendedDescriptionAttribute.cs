// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A display title and a longer description of a member (e.g. an enum value).</summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class ExtendedDescriptionAttribute : Attribute
{
    public ExtendedDescriptionAttribute(string shortDescription, string longDescription)
    {
        this.ShortDescription = shortDescription;
        this.LongDescription = longDescription;
    }

    public string ShortDescription { get; }
    public string LongDescription { get; }
}
