/*
 * Builds a three-tab strip linking to one application's configuration file, SQL script and text
 * template overview pages, highlighting the caller's chosen tab. The tabs are created as child
 * controls in the constructor, and rendering emits them with writer formatting switched off.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.TextTemplates;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ApplicationAssetsTabs : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Every link URL is built from applicationId, and each Tab's flag is true only when
        /// selectedTab names that tab.
        /// </summary>
        public ApplicationAssetsTabs(SelectedTab selectedTab, int applicationId)
        {

            this.Controls.Add(
                new HollowTabs(
                    new Tab(
                        new A(ConfigurationFileOverviewPage.BuildUrl(applicationId), "Configuration Files"),
                        selectedTab == SelectedTab.ConfigFiles
                    ),
                    new Tab(
                        new A(ChangeScriptsOverviewPage.BuildUrl(applicationId), "SQL Scripts"),
                        selectedTab == SelectedTab.SqlScripts
                    ),
                    new Tab(
                        new A(TextTemplatesOverviewPage.BuildUrl(applicationId), "Text Templates"),
                        selectedTab == SelectedTab.TextTemplates
                    )
                       
                    )
            );
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            bool original = writer.DisableFormatting;

            // Formatting is turned off just for this control's output, then the previous value is
            // restored so later content renders as before.
            writer.DisableFormatting = true;
            base.WriteHtml(writer);
            writer.DisableFormatting = original;
        }

        /// <summary>
        /// PowerShell and Shell have no tab here, so passing either leaves no tab selected.
        /// </summary>
        public enum SelectedTab
        {
            PowerShell,
            Shell,
            ConfigFiles,
            SqlScripts,
            TextTemplates
        }
    }
}
