// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;th&gt; element.</summary>
    public class Th : Element
    {
        public Th(params object[] content)
            : base("th", content)
        {
        }
    }
}
