// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;b&gt; element.</summary>
    public class B : Element
    {
        public B(params object[] content)
            : base("b", content)
        {
        }
    }
}
