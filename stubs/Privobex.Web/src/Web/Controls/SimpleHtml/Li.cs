// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;li&gt; element.</summary>
    public class Li : Element
    {
        public Li(params object[] content)
            : base("li", content)
        {
        }
    }
}
