// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>A row of tabs: &lt;ul class="underlined-tabs"&gt; of <see cref="Tab"/>s.</summary>
    public class UnderlinedTabs : Ul
    {
        public UnderlinedTabs(params object[] tabs)
            : base(tabs)
        {
            this.Classes.Add("underlined-tabs");
        }

        /// <summary>Adds a tab linking to the URL, marked as the current one when selected.</summary>
        public void Add(string text, string url, bool selected = false) => this.Controls.Add(new Tab(text, url, selected));
    }
}
