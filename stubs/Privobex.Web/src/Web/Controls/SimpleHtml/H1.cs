// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;h1&gt; element.</summary>
    public class H1 : Element
    {
        public H1(params object[] content)
            : base("h1", content)
        {
        }
    }
}
