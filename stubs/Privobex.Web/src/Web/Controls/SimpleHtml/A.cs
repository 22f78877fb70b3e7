// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls.SimpleHtml
{
    /// <summary>The HTML &lt;a&gt; element: <c>new A("text")</c>, or <c>new A(href, content...)</c>.</summary>
    public class A : Element
    {
        public A(params object[] content)
            : base("a", content)
        {
        }

        public A(string href, object content, params object[] moreContent)
            : base("a", content, moreContent)
        {
            this.Href = href;
        }

        public string Href
        {
            get => this.Attributes["href"];
            set => this.Attributes["href"] = value;
        }

        public string Target
        {
            get => this.Attributes["target"];
            set => this.Attributes["target"] = value;
        }

        public string Title
        {
            get => this.Attributes["title"];
            set => this.Attributes["title"] = value;
        }
    }
}
