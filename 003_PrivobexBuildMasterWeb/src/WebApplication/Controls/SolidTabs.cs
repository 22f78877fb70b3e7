using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// A row of tabs drawn as solid buttons, such as the Application and Global (Shared) switch of the
    /// shared component lists: &lt;ul class="solid-tabs"&gt; of <see cref="Tab"/>s.
    /// </summary>
    internal sealed class SolidTabs : Ul
    {
        public SolidTabs(params Tab[] tabs)
            : base(tabs)
        {
            this.Classes.Add("solid-tabs");
        }
    }
}
