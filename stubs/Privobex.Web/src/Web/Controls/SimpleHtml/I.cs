// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;i&gt; element.</summary>
    public class I : Element
    {
        public I(params object[] content)
            : base("i", content)
        {
        }
    }
}
