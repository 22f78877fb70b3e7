// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;tr&gt; element.</summary>
    public class Tr : Element
    {
        public Tr(params object[] content)
            : base("tr", content)
        {
        }
    }
}
