// Replacement for the maker's core library: only the members this product calls.
using System.Web;

namespace Privobex.Documentation;

/// <summary>Highlighted values, listed with commas.</summary>
public sealed class ListHilite : DescriptionElement
{
    public ListHilite(IEnumerable<string> items) => this.Items = (items ?? []).Where(i => !string.IsNullOrEmpty(i)).ToArray();

    public ListHilite(params string[] items) : this((IEnumerable<string>)items)
    {
    }

    public IReadOnlyList<string> Items { get; }

    public override string ToHtml() => string.Join(", ", this.Items.Select(i => "<span class=\"hilite\">" + HttpUtility.HtmlEncode(i) + "</span>"));

    public override string ToString() => string.Join(", ", this.Items);
}
