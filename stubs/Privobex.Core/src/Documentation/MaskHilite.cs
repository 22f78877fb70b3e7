// Replacement for the maker's core library: only the members this product calls.
using System.Web;

namespace Privobex.Documentation;

/// <summary>Include and exclude file masks, highlighted: "a, b excluding c".</summary>
public sealed class MaskHilite : DescriptionElement
{
    public MaskHilite(IEnumerable<string> includes, IEnumerable<string> excludes)
    {
        this.Includes = (includes ?? []).Where(i => !string.IsNullOrEmpty(i)).ToArray();
        this.Excludes = (excludes ?? []).Where(i => !string.IsNullOrEmpty(i)).ToArray();
    }

    public IReadOnlyList<string> Includes { get; }
    public IReadOnlyList<string> Excludes { get; }

    public override string ToHtml()
    {
        var html = Join(this.Includes.Count > 0 ? this.Includes : ["*"]);
        if (this.Excludes.Count > 0)
            html += " excluding " + Join(this.Excludes);
        return html;

        static string Join(IEnumerable<string> items) => string.Join(", ", items.Select(i => "<span class=\"hilite\">" + HttpUtility.HtmlEncode(i) + "</span>"));
    }

    public override string ToString()
    {
        var text = string.Join(", ", this.Includes.Count > 0 ? this.Includes : ["*"]);
        if (this.Excludes.Count > 0)
            text += " excluding " + string.Join(", ", this.Excludes);
        return text;
    }
}
