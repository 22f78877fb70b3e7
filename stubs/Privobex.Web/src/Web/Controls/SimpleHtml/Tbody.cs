// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;tbody&gt; element.</summary>
    public class Tbody : Element
    {
        public Tbody(params object[] content)
            : base("tbody", content)
        {
        }
    }
}
