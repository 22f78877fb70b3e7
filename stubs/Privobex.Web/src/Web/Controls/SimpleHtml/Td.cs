// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;td&gt; element.</summary>
    public class Td : Element
    {
        public Td(params object[] content)
            : base("td", content)
        {
        }
    }
}
