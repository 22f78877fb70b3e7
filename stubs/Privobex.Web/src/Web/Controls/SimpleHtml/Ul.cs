// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;ul&gt; element.</summary>
    public class Ul : Element
    {
        public Ul(params object[] content)
            : base("ul", content)
        {
        }
    }
}
