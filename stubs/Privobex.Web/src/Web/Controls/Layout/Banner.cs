// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>The banner at the top of a page: &lt;div class="banner-wrapper ..."&gt;&lt;div class="banner"&gt;...&lt;/div&gt;&lt;/div&gt;.</summary>
    public class Banner : Div
    {
        private readonly Div inner;

        public Banner(params object[] content)
        {
            this.inner = new Div(content) { Class = "banner" };
            this.Controls.Add(this.inner);
        }

        /// <summary>Classes of the outer (wrapper) element.</summary>
        public List<string> WrapperCssClasses { get; } = new List<string> { "banner-wrapper" };

        protected override void Initialize()
        {
            base.Initialize();
            foreach (var c in this.WrapperCssClasses)
            {
                if (!this.Classes.Contains(c))
                    this.Classes.Add(c);
            }
        }
    }
}
