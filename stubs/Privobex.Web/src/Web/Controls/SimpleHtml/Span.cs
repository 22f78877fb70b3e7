// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;span&gt; element.</summary>
    public class Span : Element
    {
        public Span(params object[] content)
            : base("span", content)
        {
        }
    }
}
