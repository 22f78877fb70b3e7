// Replacement for the maker's core library: only the members this product calls.
using System.Text;
using System.Web;

namespace Privobex.Documentation;

/// <summary>
/// A description made of parts: text (strings or other values), <see cref="Hilite"/>s and nested
/// descriptions. <see cref="ToHtml"/> encodes the text and marks highlights; <see cref="ToString"/>
/// gives plain text.
/// </summary>
public class RichDescription
{
    private readonly List<object> contents = [];

    public RichDescription(params object[] contents) => this.AppendContent(contents);

    public IReadOnlyList<object> Contents => this.contents;

    public RichDescription AppendContent(params object[] contents)
    {
        if (contents != null)
        {
            foreach (var c in contents)
            {
                if (c != null)
                    this.contents.Add(c);
            }
        }
        return this;
    }

    public string ToHtml()
    {
        var sb = new StringBuilder();
        foreach (var c in this.contents)
        {
            switch (c)
            {
                case DescriptionElement e:
                    sb.Append(e.ToHtml());
                    break;
                case RichDescription d:
                    sb.Append(d.ToHtml());
                    break;
                default:
                    sb.Append(HttpUtility.HtmlEncode(c.ToString()));
                    break;
            }
        }
        return sb.ToString();
    }

    public override string ToString() => string.Concat(this.contents.Select(c => c.ToString()));
}
