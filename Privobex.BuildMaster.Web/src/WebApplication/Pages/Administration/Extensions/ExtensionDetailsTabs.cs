/*
 * Renders the tab strip shared by the extension detail pages, marking the tab named by selectedTab
 * as current. The Components tab is always shown. The Configuration tab appears only when the
 * extension defines configuration variables. The legacy profiles tab appears only when the
 * extension has configurer components and at least one deployment plan exists.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Configurers;
using Privobex.BuildMaster.Variables;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions
{
    internal sealed class ExtensionDetailsTabs : Div
    {
        public enum SelectedTab { Components, Configuration, LegacyConfigurationProfiles }

        public ExtensionDetailsTabs(PrivobexExtension extension, SelectedTab selectedTab)
        {
            // The plan lookup runs for every construction, because its result is needed for the
            // legacy-tab condition below.
            var profilePlanResult = DB.Plans_GetDeploymentPlans(YNIndicator.Yes);
            // Both conditions must hold: at least one component based on ConfigurerBase, and at
            // least one plan in either list of the query result.
            var hasLegacyConfigurers = extension.AllComponents.Any(c => c.ComponentBaseType == typeof(ConfigurerBase))
                && (profilePlanResult.ApplicationDeploymentPlans.Any() || profilePlanResult.DeploymentPlans.Any());

            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(
                        new A(ExtensionDetailsPage.BuildUrl(extension.Name), "Components"),
                        selectedTab == SelectedTab.Components
                    ),
                    new Tab(
                        new A(ExtensionConfigurationVariablesPage.BuildUrl(extension.Name), "Configuration"),
                        selectedTab == SelectedTab.Configuration
                    )
                    {
                        // Hidden when the extension has no configuration variables, so there is no
                        // link to an empty page.
                        Visible = ExtensionConfigurationVariable.GetExtensionVariables(extension.Name).Any()
                    },
                    new Tab(
                        new A(ConfigurationProfilesOverviewPage.BuildUrl(extension.Name), "Legacy Configuration Profiles"),
                        selectedTab == SelectedTab.LegacyConfigurationProfiles
                    )
                    {
                        Visible = hasLegacyConfigurers
                    }
                )
            );
        }
    }
}
