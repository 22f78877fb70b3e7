// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;h4&gt; element.</summary>
    public class H4 : Element
    {
        public H4(params object[] content)
            : base("h4", content)
        {
        }
    }
}
