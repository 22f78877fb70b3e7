// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;pre&gt; element.</summary>
    public class Pre : Element
    {
        public Pre(params object[] content)
            : base("pre", content)
        {
        }
    }
}
