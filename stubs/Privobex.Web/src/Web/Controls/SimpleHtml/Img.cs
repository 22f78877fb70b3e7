// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;img&gt; element.</summary>
    public class Img : Element
    {
        public Img()
            : base("img")
        {
        }

        public Img(string src, string alt = null)
            : base("img")
        {
            this.Src = src;
            this.Alt = alt;
        }

        public string Src
        {
            get => this.Attributes["src"];
            set => this.Attributes["src"] = value;
        }

        public string Alt
        {
            get => this.Attributes["alt"];
            set => this.Attributes["alt"] = value;
        }
    }
}
