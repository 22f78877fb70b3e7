/*
 * Builds the strip of underlined tabs shared by the global asset pages, one link per asset
 * listing, and marks as selected only the tab whose enum value the caller passes in. Two tabs are
 * shown or hidden by configuration flags.
 */
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ScriptAssets;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.Scripts;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class GlobalAssetsTabs : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Each value matches one tab below. Tabs compare to it by equality only, so the order of
        /// values has no effect on which tab is selected.
        /// </summary>
        public enum SelectedTab
        {
            Plans,
            Modules,
            PowerShell,
            Shell,
            Legacy,
            TextTemplates,
            AllScripts
        }

        public GlobalAssetsTabs(SelectedTab selectedTab)
        {
            // The Legacy tab stays visible while it is selected even if legacy scripts are turned
            // off, so its own page never loses its tab. All Scripts follows only the
            // preview-navigation flag and can be hidden even while selected.
            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(new A(PlansOverviewPage.BuildUrl(), "Plans"), selectedTab == SelectedTab.Plans),
                    new Tab(new A(TemplatePlansOverviewPage.BuildUrl(), "Modules"), selectedTab == SelectedTab.Modules),
                    new Tab(new A(ManageGlobalPowerShellScriptsPage.BuildUrl(), "PowerShell Scripts"), selectedTab == SelectedTab.PowerShell),
                    new Tab(new A(ManageGlobalShellScriptsPage.BuildUrl(), "Shell Scripts"), selectedTab == SelectedTab.Shell),
                    new Tab(new A(ScriptsOverviewPage.BuildUrl(), "Legacy Scripts"), selectedTab == SelectedTab.Legacy) { Visible = BuildMasterConfig.Legacy.Scripts || selectedTab == SelectedTab.Legacy },
                    new Tab(new A(ManageGlobalTextTemplateAssetsPage.BuildUrl(), "Text Templates"), selectedTab == SelectedTab.TextTemplates),
                    new Tab(new A(ListScriptsPage.BuildUrl(), "All Scripts"), selectedTab == SelectedTab.AllScripts) { Visible = BuildMasterConfig.PreviewFeatures.EnableNewApplicationNavigation }
                )
            );
        }
    }
}
