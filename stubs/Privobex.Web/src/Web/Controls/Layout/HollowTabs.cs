// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls.Layout
{
    /// <summary>A row of hollow (outlined) tabs: &lt;ul class="hollow-tabs"&gt; of <see cref="Tab"/>s.</summary>
    public class HollowTabs : Ul
    {
        public HollowTabs(params object[] tabs)
            : base(tabs)
        {
            this.Classes.Add("hollow-tabs");
        }
    }
}
