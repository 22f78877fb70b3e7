// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>A &lt;style&gt; element holding the given CSS as it is.</summary>
    public class StyleBlock : Element
    {
        public StyleBlock(string css)
            : base("style")
        {
            this.Attributes["type"] = "text/css";
            if (css != null)
                this.Controls.Add(new LiteralControl(css));
        }
    }
}
