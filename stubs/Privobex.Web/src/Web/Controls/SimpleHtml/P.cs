// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;p&gt; element.</summary>
    public class P : Element
    {
        public P(params object[] content)
            : base("p", content)
        {
        }
    }
}
