// Replacement for the maker's core library: only the members this product calls.
using System.Web;

namespace Privobex.Documentation;

/// <summary>A highlighted value in a description.</summary>
public class Hilite : DescriptionElement
{
    public Hilite(string text) => this.Text = text;

    public string Text { get; }

    protected virtual string CssClass => "hilite";

    public override string ToHtml() => "<span class=\"" + this.CssClass + "\">" + HttpUtility.HtmlEncode(this.Text ?? string.Empty) + "</span>";

    public override string ToString() => this.Text ?? string.Empty;
}
