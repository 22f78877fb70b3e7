/*
 * Renders an application's setup overview: it loads the application, checks whether it has any
 * releases and reads its configured setup template name. When a template resolves, a nested
 * renderer shows whether the template's required extensions are installed, then builds a table
 * with one status row per template setting, each found by looking up the matching credential,
 * resource, variable, pipeline, plan, trigger or file for this application. Each row comes back
 * paired with an "exists" flag, and those flags decide which rows show and which next-steps or
 * optional-features box follows. Without a template, an information box points to the advanced
 * settings page instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Privobex.Agents;
using Privobex.BuildMaster.Applications;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.SetupTemplates;
using Privobex.BuildMaster.SetupTemplates.Settings;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings
{
    /// <summary>
    /// The attributes tie the page to the "/setup" URL, the ViewApplicationAdminUnlicensed task and
    /// the Overview application navigation category.
    /// </summary>
    [CanonicalUrl("/setup")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewApplicationAdminUnlicensed)]
    [ApplicationNavigationCategory(Controls.CoreLayout.PrimaryApplicationNavigationCategory.Overview)]
    internal sealed class ApplicationSetupPage : BuildMasterSimplePage, IApplicationHandler
    {
        /// <summary>
        /// CreateChildControls reads this to load the application and its releases, so it must be
        /// set before the controls are built.
        /// </summary>
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Builds this page's URL for the given application through the shared base helper, so
        /// links elsewhere can point here.
        /// </summary>
        public static string BuildUrl(ApplicationId applicationId) => BuildUrlBase<ApplicationSetupPage>(applicationId);

        /// <summary>
        /// Builds the banner and a content container whose body is either the template renderer or,
        /// when no template name resolves, an information box linking to Advanced Settings.
        /// </summary>
        protected override void CreateChildControls()
        {
            var appInfo = ApplicationCache.GetApplication(this.ApplicationId);
            // Only whether any release comes back matters here, since the result is tested with
            // Any(); the flag decides both the tab visibility and whether next steps are offered.
            var hasBuilds = DB.Releases_GetReleases(appInfo.Application_Id, null, null, 1).Any();

            // When no configuration can be created for the application, a default instance is
            // used, so reading QuickSettingsTemplateName below never dereferences null.
            var config = ApplicationConfiguration.TryCreate(appInfo) ?? new ApplicationConfiguration();

            this.Title = appInfo.Application_Name;

            SetupTemplateRenderer template = null;

            // A null result means the name matched no template, and the page then falls back to
            // the information box.
            var setupTemplate = SetupTemplate.TryCreateFromName(config.QuickSettingsTemplateName);
            if (setupTemplate != null)
            {
                // Next steps are offered only while the application has no releases, so a newly
                // set up application is steered toward configuring settings and creating its first
                // build.
                template = new SetupTemplateRenderer(setupTemplate, appInfo, !hasBuilds);
            }

            // The settings tabs are hidden only when a template exists and there are no releases
            // yet, leaving the template view alone on screen. The cast to ISimpleControl lets the
            // null-coalescing operator choose between the renderer and the InfoBox, which have
            // different static types.
            this.MainContent.Add(
                new ApplicationNavigationBanner(ApplicationId, appInfo.Application_Name + " Overview"),
                new ContentContainer(
                    new ApplicationSettingsTabs(ApplicationSettingsTabs.SelectedTab.SetUp, ApplicationId) { Visible = (template == null) | hasBuilds },
                    (ISimpleControl)template ??
                    new InfoBox(
                        InfoBoxType.Information,
                        new H2("New Feature: Application Setup Template"),
                        new P("You can get a quick overview and fast access to important settings in your application. "),
                        new P("To select a Setup Template, go to ", new SecuredLink { Href = AdvancedApplicationSettingsPage.BuildUrl(ApplicationId), InnerText = "Advanced Settings", ApplicationId = ApplicationId, Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin } }, "."),
                        new P("In a future release, this will show a default application setup template.")
                    )
                )
            );
        }

        /// <summary>
        /// Builds the template status view: an applied or cannot-apply box, the settings table, and
        /// then either next steps or an optional features table. The rows are created lazily inside
        /// Initialize.
        /// </summary>
        private sealed class SetupTemplateRenderer : SimpleVirtualCompositeControl
        {
            /// <summary>
            /// Loaded once in the constructor and reused by every variable row, so variables are
            /// read a single time per render rather than once per setting.
            /// </summary>
            private readonly IList<BuildMasterVariable> applicationVariables;
            private readonly SetupTemplate template;
            private readonly Applications_Extended applicationInfo;
            /// <summary>
            /// True only when the application had no releases at page build time; it gates the
            /// next-steps boxes in Initialize.
            /// </summary>
            private readonly bool showNextSteps;

            /// <summary>
            /// The application id copied from the application info; every lookup and URL in the row
            /// builders is scoped with it.
            /// </summary>
            public int applicationId { get; set; }

            /// <summary>
            /// Variable loading happens here, at construction inside CreateChildControls, ahead of
            /// Initialize.
            /// </summary>
            public SetupTemplateRenderer(SetupTemplate template, Applications_Extended applicationInfo, bool showNextSteps)
            {
                this.applicationId = applicationInfo.Application_Id;
                // Collects all variables reachable from this application's scope, not only those
                // defined on the application itself.
                this.applicationVariables = BuildMasterVariable.GetVariablesAccessibleFromScope(new SimpleBuildMasterContext(applicationId: this.applicationId), null).ToList();
                this.template = template;
                this.applicationInfo = applicationInfo;
                this.showNextSteps = showNextSteps;
            }

            /// <summary>
            /// Adds controls in a fixed order: extension status box, settings table, then either
            /// the next-steps box or the optional features table, and only after that
            /// base.Initialize.
            /// </summary>
            protected override void Initialize()
            {
                // A null extension list counts as satisfied, and an empty list is satisfied too,
                // since All on no items is true. Each required name must match some installed
                // extension's name, ignoring case; for ["A", "B"] both "A" and "B" must be
                // present.
                var extensionsInstalled = template.RequiredExtensions?.All(n => ExtensionsManager.GetExtensions().Any(e => e.Name.Equals(n, StringComparison.OrdinalIgnoreCase))) ?? true;
                if (extensionsInstalled)
                {
                    // With every required extension present, the template is reported as applied,
                    // along with its description and a secured link for choosing another template.
                    this.Controls.Add(new InfoBox(InfoBoxType.Success,
                        new H2("✓ " + template.Title + " Template Applied"),
                        new P(template.Description, "To select a different settings template, go to ", new SecuredLink { Href = AdvancedApplicationSettingsPage.BuildUrl(applicationId: this.applicationId), InnerText = "Advanced Settings", ApplicationId = this.applicationId, Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin } }, ".")
                    ));
                }
                else
                {
                    // The message joins required names so ["A", "B"] reads: You must install the
                    // "A" extension and the "B" extension. The install button passes the names
                    // comma-joined and is visible only to users who can perform
                    // ConfigureServerAdmin.
                    this.Controls.Add(new InfoBox(InfoBoxType.Error,
                        new H2("✗ " + template.Title + " Template Cannot be Applied"),
                        new P("You must install the \"" + string.Join("\" extension and the \"", template.RequiredExtensions) + "\" extension to use this template; this is usually done from Administration > Extensions."),
                        new P(template.Description, "To select a different settings template, go to ", new SecuredLink { Href = AdvancedApplicationSettingsPage.BuildUrl(applicationId: this.applicationId), InnerText = "Advanced Settings", ApplicationId = this.applicationId, Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin } }, "."),
                        new ActionButtonContainer(new OpenModalButtonLink(
                            Privobex.Common.WebApplication.Pages.Administration.Extensions.InstallExtensionsPage.BuildUrl(string.Join(",", template.RequiredExtensions)),
                            "Install " + string.Join(",", template.RequiredExtensions) + " Extension") { RefreshOnClose = true })
                        { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigureServerAdmin) }
                    ));
                }

                // Pairs each setting's Optional flag with the row and exists flag from
                // CreateSettingsRow. ToList materializes the list so each lookup runs once,
                // because the list is enumerated again for the table, the next-steps check and the
                // optional table.
                var settingsRows = template.Settings
                    .Select(setting => new { setting, row = this.CreateSettingsRow(setting) })
                    .Select(a => new { a.setting.Optional, a.row.exists, a.row.row })
                    .ToList();
                // The main table shows rows that exist plus every required row, so missing
                // optional settings stay hidden here. The advanced configuration row is appended
                // last, and null rows, from unknown setting types or a matching configuration, are
                // dropped.
                this.Controls.Add(
                    new StyledTable(
                        new StyledTableHeaderRow("Setting", "Description", ""),
                        settingsRows.Where(s => s.exists || !s.Optional).Select(s => s.row)
                            .Concat(new[] { this.CreateConfigurationRow(template.Configuration, ApplicationConfiguration.TryCreate(this.applicationInfo)) })
                            .Where(s => s != null)
                    )
                );

                // Next steps appear only when the template can apply and the application has no
                // releases yet; otherwise the optional features table may be shown instead.
                if (extensionsInstalled && this.showNextSteps)
                {
                    // Any required setting that is missing, including one whose row is null
                    // because its type is unrecognized, switches the box to configuration guidance
                    // instead of the create-build prompt.
                    if (settingsRows.Any(s => !s.exists && !s.Optional))
                    {
                        this.Controls.Add(
                            new InfoBox(
                                InfoBoxType.Empty,
                                new H2("Next Steps: Configure this Application"),
                                new P("You'll want to configure a few things in this application before you start using this template; otherwise, you'll probably get errors during build or deploy time. These settings are marked with a ", new InfoBlock("warning") { Solid = false, BlockType = InfoBlockType.Warning }, " icon."),
                                new P("If you'd like to create a new build anyways, go to Builds > Create New Build.")
                            )
                        );
                    }
                    else
                    {
                        // Every required setting exists, so the user is invited to create a build;
                        // the template's NextStepsTitle replaces the default heading when it is
                        // set.
                        this.Controls.Add(
                            new InfoBox(
                                InfoBoxType.Information,
                                new H2("Next Steps: ", (template.NextStepsTitle ?? "Create Your First BuildMaster Build")),
                                new P("You can create a build right away if you'd like to see how this template works in action, or you can customize the settings to work for your environment. ",
                                    "To create a new build, go to Builds > Create New Build."
                                ),
                                new ActionButtonContainer(
                                    new OpenModalButtonLink(Pages.Builds.CreateBuildPage.BuildUrl(applicationId, null), "Create New Build in BuildMaster")
                                )
                            )
                        );

                    }
                }
                else if (settingsRows.Any(s => !s.exists && s.Optional))
                {
                    // Reached when extensions are missing or the application already has releases;
                    // it lists only the missing optional settings. The advanced configuration row
                    // is appended again, so a mismatched configuration shows in both tables.
                    this.Controls.Add(
                        new TitledContainer("Optional Features", 
                            new StyledTable(
                                new StyledTableHeaderRow("Setting", "Description", ""),
                                settingsRows.Where(s => !s.exists && s.Optional)
                                    .Select(s => s.row)
                                    .Concat(new[] { this.CreateConfigurationRow(template.Configuration, ApplicationConfiguration.TryCreate(this.applicationInfo)) })
                                    .Where(s => s != null)
                            )
                        )
                    );
                }

                // The base initialization runs after this control's children have been added.
                base.Initialize();
            }
            /// <summary>
            /// Dispatches on the setting's runtime type, and the first matching pattern wins. A
            /// null setting or any type not listed yields a null row with exists false, which the
            /// table filters out.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateSettingsRow(SetupTemplateSetting setting)
            {
                if (setting == null )
                    return (null, false);

                // Each branch unpacks the setting's own fields and passes them, with SettingName,
                // SettingPurpose and Optional, to the matching row builder.
                if (setting is CredentialSetting cred)
                    return this.CreateCredentialSettingRow(cred.CredentialType, cred.CredentialName, cred.SettingName, cred.SettingPurpose, cred.Optional);

                if (setting is SecureResourceSetting secureRes)
                    return CreateSecureResourceSettingRow(secureRes.SecureResourceName, secureRes.SettingName, secureRes.SettingPurpose, secureRes.Optional);

                if (setting is VariableSetting variable)
                    return this.CreateVariableSettingRow(variable.VariableName, variable.SettingName, variable.SettingPurpose, variable.Optional, variable.InitialValue);

                if (setting is PipelineSetting pipeline)
                    return this.CreatePipelineSettingRow(pipeline.PipelineName, pipeline.SettingName, pipeline.SettingPurpose, pipeline.Optional);

                if (setting is ReleaseTemplateSetting releaseTemplate)
                    return this.CreateReleaseTemplateSettingRow(releaseTemplate.ReleaseTemplateName, releaseTemplate.SettingName, releaseTemplate.SettingPurpose, releaseTemplate.Optional);

                if (setting is PlanSetting plan)
                    return this.CreatePlanSettingRow(plan.PlanName, plan.SettingName, plan.SettingPurpose, plan.Optional, plan.RequiresEdit);

                if (setting is BuildTriggerSetting trigger)
                    return this.CreateBuildTriggerRow(trigger.BuildTriggerName, trigger.SettingName, trigger.SettingPurpose, trigger.Optional);

                if (setting is IssueSourceSetting issueSource)
                    return this.CreateIssueSourceSettingRow(issueSource.IssueSourceName, issueSource.SettingName, issueSource.SettingPurpose, issueSource.Optional);

                if (setting is ConfigurationFileSetting configFile)
                    return this.CreateConfigurationFileSettingRow(configFile.ConfigurationFileName, configFile.SettingName, configFile.SettingPurpose, configFile.Optional, configFile.RequiresEdit);

                if (setting is TextTemplateSetting textTemplate)
                    return this.CreateTextTemplateSettingRow(textTemplate.TextTemplateName, textTemplate.SettingName, textTemplate.SettingPurpose, textTemplate.Optional, textTemplate.RequiresEdit);

                // Package source settings carry no name to search for; any qualifying package
                // source satisfies them.
                if (setting is PackageSourceSetting packageSource)
                    return this.CreatePackageSourceSettingRow(packageSource.SettingName, packageSource.SettingPurpose, packageSource.Optional);
                
                // Container sources are matched by ResourceName, and InitialPrefix is passed along
                // to detect a registry prefix that was never changed.
                if (setting is ContainerSourceSetting containerSource)
                    return this.CreateContainerSourceSettingRow(containerSource.SettingName, containerSource.SettingPurpose, containerSource.Optional, containerSource.ResourceName, containerSource.InitialPrefix);

                return (null, false);
            }

            /// <summary>
            /// Returns a row and whether a matching credential exists. A blank credential type
            /// yields no row. The name falls back to the type and the label to the name; for type
            /// "T" with no name, label or purpose, the row is labelled "T" and searches for a
            /// credential named "T".
            /// </summary>
            private (StyledTableRow row, bool exists) CreateCredentialSettingRow(string credentialType, string credentialName, string settingName, string settingPurpose, bool optional)
            {
                if (string.IsNullOrWhiteSpace(credentialType))
                    return (null, false);

                credentialName = credentialName ?? credentialType;
                settingName = settingName ?? credentialName;
                // The purpose is turned into a phrase for the sentences below; for "deploy" it
                // becomes " to deploy", and null leaves it adding nothing.
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                // "*" accepts any credential; otherwise both type and name must match, ignoring
                // case. Of those, the first record wins, and it must belong to this application,
                // or, for a named type, may also be system level. For "*" a system-level
                // credential alone is not accepted.
                var result = DB.Credentials_GetCredentials()
                    .Where(cred => credentialType == "*" || (string.Equals(cred.LegacyResourceCredentialType_Name, credentialType, StringComparison.OrdinalIgnoreCase) && string.Equals(cred.Credential_Name, credentialName, StringComparison.OrdinalIgnoreCase)))
                    .FirstOrDefault(cred => (credentialType != "*" && !cred.Application_Id.HasValue) || cred.Application_Id == this.applicationId);
                
                ISimpleControl credentialNameControl;
                string configurationSummaryControl;
                // The Credentials link is built the same way whether or not a match is found.
                ISimpleControl configurationLinkControl = new SecuredLink { Text = "Credentials", Href = Pages.Credentials.ListSecureCredentialsPage.BuildUrl(this.applicationId), Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin } };

                bool configExists;
                if (result == null)
                {
                    // A missing optional setting is shown as plain italic text; a missing required
                    // one gets a warning marker, the same convention the other row builders
                    // follow.
                    credentialNameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    if (credentialType == "*")
                        configurationSummaryControl = "A credential " + (optional ? "can" : "must") + " be configured at the application or system level" + settingPurpose + ".";
                    else
                        configurationSummaryControl = "A credential named \"" + credentialName + "\" " + (optional ? "can" : "must") + " be configured at the application or system level" + settingPurpose + ".";

                    configExists = false;
                }
                else
                {
                    // Errors while building the edit link or describing the credential are shown
                    // in the row rather than failing the page.
                    try
                    {
                        credentialNameControl = new SecuredModalHyperLink { Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin }, Href = Pages.Credentials.EditCredentialPage.BuildUrl(result.Credential_Id, applicationId: result.Application_Id), InnerText = settingName };

                        // A null result or a null description is rendered as «unknown».
                        var cred = ResourceCredentials.TryCreate(result.LegacyResourceCredentialType_Name, result.Credential_Name, result.Environment_Id, result.Application_Id, true);
                        configurationSummaryControl = "The \"" + result.Credential_Name + "\" resource credential is configured (" + (cred?.GetDescription()?.ToString() ?? "«unknown»") + ")" + settingPurpose + ".";
                    }
                    catch (Exception ex)
                    {
                        credentialNameControl = new InfoBlock(settingName) { BlockType = InfoBlockType.Error, Solid = false };
                        configurationSummaryControl = "Error reading credential: " + ex.Message;
                    }

                    // The row counts as existing even when reading it failed, because a matching
                    // record was found.
                    configExists = true;
                }

                return (
                    new StyledTableRow(credentialNameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Same shape as the credential row, but it searches the secure resources resolved for
            /// this application by qualified name, ignoring case; "*" takes the first one returned.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateSecureResourceSettingRow(string secureResourceName, string settingName, string settingPurpose, bool optional)
            {
                if (string.IsNullOrWhiteSpace(secureResourceName))
                    return (null, false);

                settingName = settingName ?? secureResourceName;
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                var result = Privobex.SDK.GetSecureResources(new ResourceResolutionContext(this.applicationId)).Where(res => secureResourceName == "*" || string.Equals(secureResourceName, res.QualifiedName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

                ISimpleControl nameControl;
                string configurationSummaryControl;
                ISimpleControl configurationLinkControl = new A(Pages.SecureResources.ListSecureResourcesPage.BuildUrl(applicationId: this.applicationId), "Secure Resources").ToSecuredLink(BuildMasterSecuredTask.ConfigureApplicationAdmin);

                bool configExists;
                if (result == null)
                {
                    // For "*" the name clause is empty, giving "A secure resource must be
                    // configured..."; for "R" it reads "A secure resource named "R" must be
                    // configured...".
                    var s = secureResourceName == "*" ? "" : "named \"" + secureResourceName + "\" ";
                    var m = optional ? "can" : "must";

                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "A secure resource " + s +  m + " be configured at the application or system level" + settingPurpose + ".";
                    configExists = false;

                }
                else
                {
                    // Failures while linking or creating the resource turn the label into an error
                    // marker whose text is the exception message.
                    try
                    {
                        nameControl = new ModalHyperLink { Href = Pages.SecureResources.EditSecureResourcePage.BuildUrl(result.Id), InnerText = settingName }.ToSecuredLink(BuildMasterSecuredTask.ConfigureApplicationAdmin);

                        var cred = SecureResource.Create(result.QualifiedName, new ResourceResolutionContext(this.applicationId));

                        configurationSummaryControl = "The \"" + result.QualifiedName + "\" resource credential is configured (" + (cred?.GetDescription()?.ToString() ?? "«unknown»") + ")" + settingPurpose + ".";
                    }
                    catch (Exception ex)
                    {
                        nameControl = new InfoBlock(settingName) { BlockType = InfoBlockType.Error, Solid = false };
                        configurationSummaryControl = "Error reading resource: " + ex.Message;
                    }
                    // As with credentials, a found record counts as existing even if describing it
                    // threw.
                    configExists = true;
                }

                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Looks the variable up by name, ignoring case, in the list preloaded by the
            /// constructor. The Variables link is a plain link with no task check.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateVariableSettingRow(string variableName, string settingName, string settingPurpose, bool optional, string defaultValue)
            {
                if (string.IsNullOrWhiteSpace(variableName))
                    return (null, false);

                settingName = settingName ?? variableName;
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                var result = this.applicationVariables.FirstOrDefault(v => v.Name.Name.Equals(variableName, StringComparison.OrdinalIgnoreCase));
                
                ISimpleControl nameControl;
                string configurationSummaryControl;
                ISimpleControl configurationLinkControl = new A(ApplicationVariablesPage.BuildUrl(this.applicationId), "Variables");

                bool configExists;
                if (result == null)
                {
                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    // The message quotes the name with a leading "$", for example "$Url must be
                    // created to deploy."
                    configurationSummaryControl = "$" + variableName + " " + (optional ? "can" : "must") + " be created" + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    nameControl = new SecuredModalHyperLink { Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin }, Href = Pages.Variables.CreateOrEditVariablePage.BuildUrl((int)result.Id), InnerText = settingName };
                    // A value still equal to the template's InitialValue counts as not set: the
                    // edit link is wrapped in a warning and exists is false. For InitialValue "x"
                    // and a stored value "x", the row reads "$Name must be set"; the comparison is
                    // case-sensitive, and two nulls also match.
                    if (defaultValue == result.UnprocessedValue)
                    {
                        configurationSummaryControl = "$" + variableName + " must be set" + settingPurpose + ".";
                        configExists = false;
                        nameControl = new InfoBlock(nameControl) { BlockType = InfoBlockType.Warning, Solid = false };
                    }
                    else
                    {
                        // A changed value is summarized by the variable's own ToString.
                        configurationSummaryControl = result.ToString();
                        configExists = true;
                    }
                }

                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Resolves the pipeline through the pipeline cache by application and name. The label
            /// defaults to the name plus " Pipeline", so "Main" becomes "Main Pipeline".
            /// </summary>
            private (StyledTableRow row, bool exists) CreatePipelineSettingRow(string pipelineName, string settingName, string settingPurpose, bool optional)
            {
                if (string.IsNullOrWhiteSpace(pipelineName))
                    return (null, false);

                settingName = settingName ?? pipelineName + " Pipeline";
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                ISimpleControl nameControl;
                string configurationSummaryControl;
                
                PipelineLoadResults pipelineLoadResults = PipelineCache.GetPipeline(this.applicationId, pipelineName);
                bool configExists;
                // A load result without a pipeline is treated as missing.
                if (pipelineLoadResults.Pipeline == null)
                {
                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "A pipeline named \"" + pipelineName + "\" " + (optional ? "can" : "must") + " be created" + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    // The overview link identifies the pipeline by an item id parsed from the
                    // application id and the pipeline name.
                    nameControl = new A (Pages.Pipelines.PipelineOverviewPage.BuildUrl(RaftItemId.Parse(RaftItemType.Pipeline, this.applicationId, pipelineName), this.applicationId), settingName);
                    configurationSummaryControl = "The \"" + pipelineName + "\" pipeline is used" + settingPurpose + ".";
                    configExists = true;
                }
                
                // The trailing Pipelines link requires the ManagePipelines task rather than
                // application admin.
                ISimpleControl configurationLinkControl = new SecuredLink { Text = "Pipelines", Href = Pages.Pipelines.ListPipelinesPage.BuildUrl(this.applicationId), Tasks = new[] { BuildMasterSecuredTask.ManagePipelines }, ApplicationId = this.applicationId };
                
                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Loads the release template by name for this application; a load result with no
            /// template counts as missing.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateReleaseTemplateSettingRow(string releaseTemplateName, string settingName, string settingPurpose, bool optional)
            {
                if (string.IsNullOrWhiteSpace(releaseTemplateName))
                    return (null, false);

                settingName = settingName ?? releaseTemplateName;
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                ISimpleControl nameControl;
                string configurationSummaryControl;
                
                var templateResults = ReleaseTemplate.LoadFromRaft(this.applicationId, releaseTemplateName);
                bool configExists;
                if (templateResults.ReleaseTemplate == null)
                {
                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "A release template named \"" + releaseTemplateName + "\" " + (optional ? "can" : "must") + " be created" + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    // Editing the release template requires ManageReleaseTemplates and uses the
                    // template id from the load result.
                    nameControl = new SecuredLink { Text = settingName, Href = Pages.ReleaseTemplates.EditReleaseTemplatePage.BuildUrl(this.applicationId, templateResults.ReleaseTemplateId), Tasks = new[] { BuildMasterSecuredTask.ManageReleaseTemplates }, ApplicationId = this.applicationId };
                    configurationSummaryControl = "The \"" + releaseTemplateName + "\" release template is used" + settingPurpose + ".";
                    configExists = true;
                }

                ISimpleControl configurationLinkControl = new A(Pages.ReleaseTemplates.ReleaseTemplatesOverviewPage.BuildUrl(this.applicationId), "Release Templates");

                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Checks that a plan of this name exists for the application. When requiresEdit is
            /// set, the plan must also have moved past its initial version, or the row is marked as
            /// needing an edit.
            /// </summary>
            private (StyledTableRow row, bool exists) CreatePlanSettingRow(string planName, string settingName, string settingPurpose, bool optional, bool requiresEdit)
            {
                bool configExists = false;
                if (string.IsNullOrWhiteSpace(planName))
                    return (null, configExists);

                // The label defaults to the plan name plus a fixed plan suffix.
                settingName = settingName ?? planName + " OtterScript plan";
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                ISimpleControl nameControl;
                string configurationSummaryControl;
                
                // A load result that reports not existing produces the can/must be created
                // message.
                RaftItemLoadResults result = RaftItems.GetItem(RaftItemType.Plan, this.applicationId, planName, null);
                if (!result.Exists)
                {
                    if (optional)
                    {
                        nameControl = new I(settingName);
                        configurationSummaryControl = "An OtterScript plan named \"" + planName + "\" can be created" + settingPurpose + ".";
                    }
                    else
                    {
                        nameControl = new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                        configurationSummaryControl = "An OtterScript plan named \"" + planName + "\" must be created" + settingPurpose + ".";
                    }
                    
                }
                else if (AH.ParseInt(result.ItemVersion) == 0 && requiresEdit)
                {
                    // Reached when the parsed ItemVersion is 0 and the template requires an edit:
                    // the plan exists but is reported as not configured, so a required one
                    // triggers the configuration guidance.
                    configExists = false;
                    nameControl = new InfoBlock(new PopupHyperlink(Privobex.BuildMaster.WebApplication.Pages.Plans.Editor.PlanEditorPage.BuildUrl(result, null), settingName)) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "The \"" + planName + "\" OtterScript plan must be edited" + settingPurpose + ".";
                }
                else
                {
                    // Either no edit is required or the plan has a nonzero version, so it counts
                    // as configured.
                    configExists = true;
                    nameControl = new PopupHyperlink(Privobex.BuildMaster.WebApplication.Pages.Plans.Editor.PlanEditorPage.BuildUrl(result, null), settingName);
                    configurationSummaryControl = "The \"" + planName + "\" OtterScript plan is used" + settingPurpose + ".";
                }

                // The Scripts link is unsecured and is the same in every branch.
                ISimpleControl configurationLinkControl = new A(Pages.Scripts.ListScriptsPage.BuildUrl(this.applicationId), "Scripts");

                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// A trigger is satisfied by either a webhook or a repository monitor of this
            /// application whose name matches, ignoring case; "*" accepts any of either kind. The
            /// label defaults to "Build Trigger".
            /// </summary>
            private (StyledTableRow row, bool exists) CreateBuildTriggerRow(string triggerName, string settingName, string settingPurpose, bool optional)
            {
                bool configExists = false;
                if (string.IsNullOrWhiteSpace(triggerName))
                    return (null, configExists);

                settingName = settingName ?? "Build Trigger";
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                ISimpleControl nameControl;
                string configurationSummaryControl;

                // Both lists are searched before branching, and the first match of each kind is
                // kept.
                var webhookResult = DB.Webhooks_GetWebhooks(true).FirstOrDefault(wh => wh.Application_Id.Equals(this.applicationId) && (triggerName == "*" || wh.Webhook_Name.Equals(triggerName, StringComparison.OrdinalIgnoreCase)));
                var repositoryMonitorResult = DB.RepositoryMonitors_GetRepositoryMonitors(true).FirstOrDefault(rm => rm.Application_Id.Equals(this.applicationId) && (triggerName == "*" || rm.RepositoryMonitor_Name.Equals(triggerName, StringComparison.OrdinalIgnoreCase)));
                if (webhookResult == null && repositoryMonitorResult == null)
                {
                    // For "*" the name clause is empty, so the message reads "A build trigger"
                    // followed by can or must be created.
                    var n = triggerName == "*" ? "" :  "named \"" + triggerName + "\"";

                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "A build trigger " + n + " " + (optional ? "can" : "must") + " be created" + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    // When both kinds match, the edit link goes to the repository monitor.
                    if (repositoryMonitorResult != null)
                    {
                        nameControl = new SecuredModalHyperLink { InnerText = settingName, Href = Pages.Administration.RepositoryMonitors.EditRepositoryMonitorPage.BuildUrl(repositoryMonitorResult.RepositoryMonitor_Id), Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin }, ApplicationId = this.applicationId };
                    }
                    else
                    {
                        nameControl = new SecuredModalHyperLink { InnerText = settingName, Href = Pages.Administration.Webhooks.EditWebhookPage.BuildUrl(webhookResult.Webhook_Id), Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin }, ApplicationId = this.applicationId };
                    }

                    configurationSummaryControl = "The \"" + triggerName + "\" plan will be used" + settingPurpose + ".";
                    configExists = true;
                }

                ISimpleControl configurationLinkControl = new A(ApplicationAutomaticBuildTriggersPage.BuildUrl(this.applicationId), "Triggers");

                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Finds an issue source that is global or belongs to this application; "*" takes the
            /// first such source, and otherwise the name must match, ignoring case.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateIssueSourceSettingRow(string issueSourceName, string settingName, string settingPurpose, bool optional)
            {
                bool configExists = false;
                if (string.IsNullOrWhiteSpace(issueSourceName))
                    return (null, configExists);

                settingName = settingName ?? "Issue Source";
                if (settingPurpose != null)
                    settingPurpose = " to " + settingPurpose;

                ISimpleControl nameControl;
                string configurationSummaryControl;

                // The ?? makes a null Application_Id compare equal to this application, so global
                // sources count.
                var result = DB.IssueSources_GetIssueSources(null).Where(i => this.applicationId == (i.Application_Id ?? this.applicationId)).FirstOrDefault(i => issueSourceName == "*" || i.IssueSource_Name.Equals(issueSourceName, StringComparison.OrdinalIgnoreCase));

                // The name clause starts with a space, giving "An issue source named "S" must be
                // created..." or, for "*", "An issue source must be created...".
                string s = issueSourceName == "*" ? "" :" named \"" + issueSourceName + "\"";
                if (result == null)
                {
                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "An issue source" + s + " " + (optional ? "can" : "must") + " be created" + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    nameControl = new SecuredModalHyperLink { InnerText = settingName, Href = Pages.Issues.EditIssueSourcePage.BuildUrl(result.IssueSource_Id), Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin }, ApplicationId = this.applicationId };

                    configurationSummaryControl = "This issue source" + s + " will be used" + settingPurpose + ".";
                    configExists = true;
                }

                ISimpleControl configurationLinkControl = new A(Pages.Issues.IssuesOverviewPage.BuildUrl(this.applicationId), "Issues");

                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Checks that a configuration file exists for this application, by path or any file
            /// for "*". A blank name is normalized to null and yields no row.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateConfigurationFileSettingRow(string configurationFileName, string settingName, string settingPurpose, bool optional, bool requiresEdit)
            {
                configurationFileName = string.IsNullOrWhiteSpace(configurationFileName) ? null : configurationFileName;
                if (configurationFileName == null)
                    return (null, false);

                // For "*" the default label is "Configuration File"; otherwise the requested name
                // is used.
                string configurationFileDefaultName = configurationFileName == "*" ? "Configuration File" : configurationFileName;
                settingName = settingName ?? configurationFileDefaultName;
                // Unlike most rows, the purpose always gets a default, so the summary always
                // carries a purpose phrase.
                settingPurpose = " to " + (settingPurpose ?? "store environment-specific settings after deploying your application");

                // The application id is passed to the configuration file query as a nullable int.
                var applicationId = (int?)this.applicationId;

                ISimpleControl configurationFileNameControl;
                string configurationSummaryControl;

                // Takes the first of the application's configuration files whose FilePath_Text
                // matches, ignoring case; "*" takes the first file.
                var result = DB.ConfigurationFiles_GetConfigurationFiles(applicationId).ConfigurationFiles_Extended.FirstOrDefault(c => configurationFileName == "*" || c.FilePath_Text.Equals(configurationFileName, StringComparison.OrdinalIgnoreCase));
                bool configExists;

                if (result == null)
                {
                    var fileSummary = configurationFileName == "*" ? "" : " named \"" + configurationFileName + "\"";
                    configurationFileNameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "An application configuration file" + fileSummary + " should be created to " + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    // For "*" the link text is the actual file path found, since the requested
                    // name tells the user nothing.
                    configurationFileNameControl = new PopupHyperlink(Pages.ConfigFiles.EditConfigurationFilePage.BuildUrl(result.ConfigurationFile_Id), configurationFileName == "*" ? result.FilePath_Text : settingName);
                    // A file still at version 1 when an edit is required gets a warning, yet still
                    // counts as existing, so unlike an unedited plan it does not trigger the
                    // configuration guidance.
                    if (requiresEdit && result.LatestVersion_Version_Number == 1)
                    {
                        configurationFileNameControl = new InfoBlock(configurationFileNameControl) { BlockType = InfoBlockType.Warning, Solid = false };
                        configurationSummaryControl = "The application configuration must be edited to " + settingPurpose + ".";
                        configExists = true;
                    }
                    else
                    {
                        configurationSummaryControl = "This file is used to " + settingPurpose + ".";
                        configExists = true;
                    }
                }

                ISimpleControl configurationLinkControl = new A(Pages.Applications.Configuration.ConfigurationFileOverviewPage.BuildUrl(this.applicationId), "Configuration Files");

                return (
                    new StyledTableRow(configurationFileNameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Checks that a text template of this name exists for the application, and links the
            /// found template under its scoped name.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateTextTemplateSettingRow(string textTemplateName, string settingName, string settingPurpose, bool optional, bool requiresEdit)
            {
                if (string.IsNullOrWhiteSpace(textTemplateName))
                    return (null, false);

                settingName = settingName ?? textTemplateName ?? "Text Template File";
                // The purpose defaults to storing templated configuration data during deployment.
                settingPurpose = " to " + (settingPurpose ?? "store templated configuration data during deployment");

                ISimpleControl nameControl;
                string configurationSummaryControl;
                
                var result = RaftItems.GetItem(RaftItemType.TextTemplate, this.applicationId, textTemplateName, null);
                bool configExists;
                if (!result.Exists)
                {
                    var n = " named \"" + textTemplateName + "\"";
                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "A text template file" + n + " should be created to " + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    // The link text is the template's name as scoped to this application, not the
                    // label from the template.
                    nameControl = new PopupHyperlink(Pages.ScriptAssets.EditTextTemplatePage.BuildUrl(result.RaftItemId), result.GetScopedName(this.applicationId));
                    configurationSummaryControl = "This is used to " + settingPurpose + ".";
                    configExists = true;
                }

                ISimpleControl configurationLinkControl = new A(Pages.TextTemplates.TextTemplatesOverviewPage.BuildUrl(this.applicationId), "Text Templates");

                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Satisfied when any package source exists other than those named "Templates" or
            /// "Extensions", ignoring case; the check is not limited to this application.
            /// </summary>
            private (StyledTableRow row, bool exists) CreatePackageSourceSettingRow(string settingName, string settingPurpose, bool optional)
            {
                settingName = settingName ?? "Package Source";
                settingPurpose = " to " + (settingPurpose ?? "connect to a package feed to push and/or pull packages");

                var result = SDK.GetPackageSources().Any(s => !s.ResourceInfo.Name.Equals("Templates", StringComparison.OrdinalIgnoreCase) && !s.ResourceInfo.Name.Equals("Extensions", StringComparison.OrdinalIgnoreCase));

                ISimpleControl nameControl;
                string configurationSummaryControl;

                bool configExists = result;
                if (!result)
                {
                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "A package source " + (optional ? "should" : "must") + " be created to " + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    // Even when satisfied, the label stays plain italic text because no specific
                    // source is chosen to link to.
                    nameControl = new I(settingName);
                    configurationSummaryControl = "This is used to " + settingPurpose + ".";
                    configExists = true;
                }

                ISimpleControl configurationLinkControl = new A(Pages.SecureResources.ListSecureResourcesPage.BuildUrl(this.applicationId), "Secure Resources");
                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Looks for a container source whose resource name matches, ignoring case, and whose
            /// ApplicationId equals this application's. A blank resource name counts as missing
            /// without a lookup.
            /// </summary>
            private (StyledTableRow row, bool exists) CreateContainerSourceSettingRow(string settingName, string settingPurpose, bool optional, string resourceName, string initialPrefix)
            {
                settingName = settingName ?? "Container Source";
                // The default purpose has no " to " prefix here because the messages below add it.
                settingPurpose = settingPurpose ?? "connect to a container registry to push and/or pull container images";

                var container = string.IsNullOrWhiteSpace(resourceName) ? null : SDK.GetContainerSources().FirstOrDefault(cs => cs.ResourceInfo?.Name?.Equals(resourceName, StringComparison.OrdinalIgnoreCase) == true && cs.ResourceInfo.ApplicationId == this.applicationId);

                bool configExists = container != null;

                ISimpleControl nameControl;
                string configurationSummaryControl;

                if (!configExists)
                {
                    nameControl = optional ? (ISimpleControl)new I(settingName) : new InfoBlock(settingName) { BlockType = InfoBlockType.Warning, Solid = false };
                    configurationSummaryControl = "A container source " + (optional ? "should" : "must") + " be created to " + settingPurpose + ".";
                    configExists = false;
                }
                else
                {
                    var link = new SecuredModalHyperLink { InnerText = settingName, Href = Pages.SecureResources.EditSecureResourcePage.BuildUrl(container.ResourceInfo.Id), Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin } };
                    // A found source whose RegistryPrefix still equals the template's initial
                    // prefix, ignoring case, gets a warning marker but still counts as existing.
                    nameControl = container.RegistryPrefix.Equals(initialPrefix, StringComparison.OrdinalIgnoreCase) ? (ISimpleControl)new InfoBlock(link) { BlockType = InfoBlockType.Warning, Solid = false } : link;
                    configurationSummaryControl = "This is used to " + settingPurpose + ".";
                    configExists = true;
                }

                ISimpleControl configurationLinkControl = new A(Pages.SecureResources.ListSecureResourcesPage.BuildUrl(this.applicationId), "Secure Resources");
                return (
                    new StyledTableRow(nameControl, configurationSummaryControl, configurationLinkControl),
                    configExists
                );
            }
            /// <summary>
            /// Returns an "Advanced" warning row when the application's configuration differs from
            /// any boolean the template sets, or null when there is nothing to show.
            /// </summary>
            private StyledTableRow CreateConfigurationRow(ApplicationConfigurationTemplate config, ApplicationConfiguration appConfig)
            {
                // A template without configuration values adds no row.
                if (config == null)
                    return null;

                ISimpleControl configurationFileNameControl;
                string configurationSummaryControl;
                ISimpleControl configurationLinkControl;
                
                var propsToSet = new Dictionary<string, bool>();
                var matches = true;
                // Scans the template's nullable bool properties; each non-null one must name a
                // bool property on ApplicationConfiguration, which is read by the same name.
                foreach (var p in typeof(ApplicationConfigurationTemplate).GetProperties())
                {
                    if (p.PropertyType != typeof(bool?))
                        continue;

                    var value = (bool?)p.GetValue(config);
                    if (value != null)
                    {
                        // Every value the template sets is collected for the message, even after a
                        // mismatch has been found.
                        propsToSet.Add(p.Name, value.Value);
                        // Once one comparison fails, later values are only collected, not
                        // compared.
                        if (matches)
                            matches = ((bool)typeof(ApplicationConfiguration).GetProperty(p.Name).GetValue(appConfig)) == value.Value;
                    }
                }
                // All values matching, or none being set, yields no row.
                if (matches)
                    return null;

                configurationFileNameControl = new InfoBlock("Advanced") { Solid = false, BlockType = InfoBlockType.Warning };
                // Lists every value the template sets, not only the mismatched ones: template
                // {A=true, B=false} against app {A=true, B=true} gives "A=True, B=False".
                configurationSummaryControl = "The following advanced settings should be configured: " + string.Join(", ", propsToSet.Select(k => string.Format("{0}={1}", k.Key, k.Value)));
                configurationLinkControl = new SecuredLink { Href = AdvancedApplicationSettingsPage.BuildUrl(applicationId: this.applicationId), InnerText = "Advanced Settings", ApplicationId = this.applicationId, Tasks = new[] { BuildMasterSecuredTask.ConfigureApplicationAdmin } };
                return new StyledTableRow(configurationFileNameControl, configurationSummaryControl, configurationLinkControl);
            }
        }
    }
}
