// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>One tab of <see cref="UnderlinedTabs"/>: &lt;li&gt; holding a link, class "selected" when it is the current one.</summary>
    public class Tab : Li
    {
        public Tab(object content, bool selected = false)
            : base(content)
        {
            this.Selected = selected;
        }

        public Tab(string text, string url, bool selected = false)
            : this(new A(url, text), selected)
        {
        }

        public bool Selected { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            if (this.Selected && !this.Classes.Contains("selected"))
                this.Classes.Add("selected");
        }
    }
}
