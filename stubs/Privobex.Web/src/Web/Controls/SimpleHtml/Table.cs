// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;table&gt; element.</summary>
    public class Table : Element
    {
        public Table(params object[] content)
            : base("table", content)
        {
        }
    }
}
