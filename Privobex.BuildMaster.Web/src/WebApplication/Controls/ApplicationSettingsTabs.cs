/*
 * Renders the row of tabs shown across an application's settings pages and highlights the selected
 * one. The constructor stores the selected tab and the application id. It also loads the
 * application's configuration from ApplicationCache, using an empty configuration when TryCreate
 * returns null. Initialize then builds a SolidTabs control from those fields, each tab linking to
 * its page for this application. The whole control is written with the writer's formatting
 * switched off.
 */
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Deployables;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Web.WebApplication.Pages.Credentials;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.SecureResources;
using Privobex.BuildMaster.Applications;
using Privobex.Extensibility.SecureResources;

using SlimHtmlTextWriter = Privobex.Web.SlimHtmlTextWriter;
namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ApplicationSettingsTabs : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Only some of these values have a tab in Initialize; passing a value without one leaves
        /// every tab unhighlighted.
        /// </summary>
        public enum SelectedTab
        {
            NameAndVariables,
            Basic,
            Variables,
            LegacyTemplateVariables,
            Deployables,
            DatabaseConnections,
            AutomaticBuilds,
            Credentials,
            Resources,
            Permissions,
            Advanced,
            SetUp
        }

        private SelectedTab selectedTab;
        private int applicationId;
        /// <summary>
        /// Never null after the constructor, because a blank configuration replaces a failed
        /// TryCreate; it decides whether the setup tab is shown.
        /// </summary>
        private ApplicationConfiguration config;

        public ApplicationSettingsTabs(SelectedTab selectedTab, ApplicationId applicationId)
        {
            this.selectedTab = selectedTab;
            this.applicationId = applicationId.Id;
            this.config = ApplicationConfiguration.TryCreate(ApplicationCache.GetApplication(applicationId)) ?? new ApplicationConfiguration();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Tabs appear in this order, each marked selected when selectedTab equals its value.
            // Application Setup shows only when the configuration names a quick-settings template,
            // and Deployables only when the legacy Deployables setting is on.
            this.Controls.Add(
                new SolidTabs(
                    new Tab(new A(ApplicationSetupPage.BuildUrl(applicationId), "Application Setup"), this.selectedTab == SelectedTab.SetUp) { Visible = !string.IsNullOrEmpty(this.config?.QuickSettingsTemplateName) },
                    new Tab(new A(ApplicationBasicSettingsPage.BuildUrl(applicationId), "Basic Settings"), this.selectedTab == SelectedTab.Basic),
                    new Tab(new A(ApplicationVariablesPage.BuildUrl(this.applicationId), "Variables"), this.selectedTab == SelectedTab.Variables),
                    new Tab(new A(DeployablesOverviewPage.BuildUrl(this.applicationId), "Deployables"), this.selectedTab == SelectedTab.Deployables) { Visible = BuildMasterConfig.Legacy.Deployables },
                    new Tab(new A(ListSecureCredentialsPage.BuildUrl(this.applicationId), "Credentials"), this.selectedTab == SelectedTab.Credentials),
                    new Tab(new A(ListSecureResourcesPage.BuildUrl(this.applicationId), "Resources"), this.selectedTab == SelectedTab.Resources),
                    new Tab(new A(ApplicationTasksPage.BuildUrl(this.applicationId), "Permissions"), this.selectedTab == SelectedTab.Permissions),
                    new Tab(new A(AdvancedApplicationSettingsPage.BuildUrl(this.applicationId), "Advanced"), this.selectedTab == SelectedTab.Advanced)
                )
            );
        }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // Saves the writer's current setting so formatting is off only for the tabs and is
            // restored for whatever is written next.
            bool old = writer.DisableFormatting;
            writer.DisableFormatting = true;
            base.WriteHtml(writer);
            writer.DisableFormatting = old;
        }
    }
}
