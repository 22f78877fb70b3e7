// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;h2&gt; element.</summary>
    public class H2 : Element
    {
        public H2(params object[] content)
            : base("h2", content)
        {
        }
    }
}
