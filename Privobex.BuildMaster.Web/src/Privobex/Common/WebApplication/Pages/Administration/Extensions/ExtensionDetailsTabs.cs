/*
 * Builds the tab strip shared by the extension pages: Components, Configuration and Legacy
 * Configuration Profiles, each linking to its page. The caller's SelectedTab value marks which tab
 * is current. Configuration is shown only when the extension declares configuration variables.
 * Legacy Configuration Profiles is shown only when the extension has a ConfigurerBase component
 * and at least one plan list is non-empty.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Configurers;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.Data;
using Privobex.Extensibility;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Common.WebApplication.Pages.Administration.Extensions
{
    internal sealed class ExtensionDetailsTabs : Div
    {
        public ExtensionDetailsTabs(PrivobexExtension extension, SelectedTab selectedTab)
        {
            // Plans are loaded on every render, even when the extension has no configurer
            // component.
            var plans = DB.Plans_GetDeploymentPlans(YNIndicator.Yes);
            // Both parts must hold: an extension without ConfigurerBase components hides the tab
            // even when plans exist.
            var anyLegacyProfiles = extension.AllComponents.Any(c => c.ComponentBaseType == typeof(ConfigurerBase)) && (plans.ApplicationDeploymentPlans.Any() || plans.DeploymentPlans.Any());

            this.Controls.Add(
                new UnderlinedTabs(
                    new Tab(new A(ExtensionDetailsPage.BuildUrl(extension.Name), "Components"), selectedTab == SelectedTab.Components),
                    new Tab(new A(ExtensionConfigurationVariablesPage.BuildUrl(extension.Name), "Configuration"), selectedTab == SelectedTab.Configuration) { Visible = ExtensionConfigurationVariable.GetExtensionVariables(extension.Name).Any() },
                    new Tab(new A(ConfigurationProfilesOverviewPage.BuildUrl(extension.Name), "Legacy Configuration Profiles"), selectedTab == SelectedTab.LegacyConfigurationProfiles) { Visible = anyLegacyProfiles }
                )
            );
        }

        /// <summary>
        /// Each page passes its own value, and the tab whose value matches is marked selected.
        /// </summary>
        public enum SelectedTab
        {
            Components,
            Configuration,
            LegacyConfigurationProfiles
        }
    }
}
