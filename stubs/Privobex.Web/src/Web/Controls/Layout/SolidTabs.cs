// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>A row of solid tabs: &lt;ul class="solid-tabs"&gt; of <see cref="Tab"/>s.</summary>
    public class SolidTabs : Ul
    {
        public SolidTabs(params object[] tabs)
            : base(tabs)
        {
            this.Classes.Add("solid-tabs");
        }
    }
}
