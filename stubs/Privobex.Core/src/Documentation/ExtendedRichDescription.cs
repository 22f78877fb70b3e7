// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Documentation;

/// <summary>A short description (a title) and an optional longer one.</summary>
public sealed class ExtendedRichDescription
{
    public ExtendedRichDescription(RichDescription shortDescription)
        : this(shortDescription, null)
    {
    }

    public ExtendedRichDescription(RichDescription shortDescription, RichDescription longDescription)
    {
        this.ShortDescription = shortDescription ?? new RichDescription();
        this.LongDescription = longDescription ?? new RichDescription();
    }

    public RichDescription ShortDescription { get; }
    public RichDescription LongDescription { get; }

    public string ToHtml()
    {
        var longHtml = this.LongDescription.ToHtml();
        return longHtml.Length == 0 ? this.ShortDescription.ToHtml() : this.ShortDescription.ToHtml() + " " + longHtml;
    }

    public override string ToString()
    {
        var longText = this.LongDescription.ToString();
        return longText.Length == 0 ? this.ShortDescription.ToString() : this.ShortDescription + " " + longText;
    }
}
