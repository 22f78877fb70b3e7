using System.Web;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Controls
{
    /// <summary>An <see cref="UpgradeOverview"/> written as one line.</summary>
    public sealed class UpgradeOverviewSlim : UpgradeOverview
    {
        protected override void Render(HtmlTextWriter writer)
        {
            if (!this.ShowLicenseWarning)
                return;

            writer.Write("<span class=\"upgrade-overview-slim\">");
            writer.Write(HttpUtility.HtmlEncode(this.WarningText ?? "The current license does not include this feature."));
            writer.Write(" <a href=\"/administration/licensing\">Licensing</a></span>");
        }
    }
}
