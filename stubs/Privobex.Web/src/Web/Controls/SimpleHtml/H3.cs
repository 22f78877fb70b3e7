// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;h3&gt; element.</summary>
    public class H3 : Element
    {
        public H3(params object[] content)
            : base("h3", content)
        {
        }
    }
}
