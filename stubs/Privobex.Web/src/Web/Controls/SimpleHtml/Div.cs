// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;div&gt; element.</summary>
    public class Div : Element
    {
        public Div(params object[] content)
            : base("div", content)
        {
        }
    }
}
