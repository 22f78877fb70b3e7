/*
 * Builds a settings checklist for an application. A subclass names the extensions it needs and, in
 * AddSettings, queues rows; each row looks up one piece of application configuration and shows
 * either a link to it or a warning that it must be created. Initialize first loads the
 * application's variables, then runs AddSettings so variable rows can search that list, then
 * checks the extensions. Finally it adds a status box, the settings table and an optional
 * next-steps box to Controls, in that order. Every row has three cells: a label, a sentence built
 * from the caller's purpose text, and a link to a matching overview page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Variables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AutomaticBuildTriggers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Credentials;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ReleaseTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.Issues;
using Privobex.BuildMaster.Web.WebApplication.Pages.Pipelines;
using Privobex.BuildMaster.Web.WebApplication.Pages.Variables;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Settings.SetupTemplate
{
    /// <summary>
    /// Subclasses supply only names, descriptive text and the AddSettings list, while all database
    /// lookups and rendering stay here. ApplicationId must be set before Initialize runs, because
    /// every lookup filters on it.
    /// </summary>
    internal abstract class SetupTemplate : SimpleVirtualCompositeControl
    {
        /// <summary>
        /// Holds rows in the order the Add helpers are called. Initialize passes the whole list to
        /// the table, so the first Add call becomes the first row under the header.
        /// </summary>
        private List<StyledTableRow> settings = new List<StyledTableRow>();
        /// <summary>
        /// Filled at the start of Initialize and read only by createVariableRow. It is null until
        /// then, so building a variable row before Initialize would make FirstOrDefault throw.
        /// </summary>
        private IEnumerable<BuildMasterVariable> applicationVariables;

        protected abstract IEnumerable<string> RequiredExtensionNames { get; }
        protected abstract string TemplateName { get; }
        protected abstract string TemplateDescription { get; }

        protected abstract string NextStepsTitle { get; }

        public int ApplicationId { get; set; }
        /// <summary>
        /// Shows the next-steps box only when the required extensions are also found; it has no
        /// effect in the warning case.
        /// </summary>
        public bool ShowNextSteps { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            // Must run before AddSettings, since createVariableRow searches this collection by
            // name.
            this.applicationVariables = BuildMasterVariable.GetVariablesAccessibleFromScope(new Extensibility.SimpleBuildMasterContext(applicationId: this.ApplicationId), onlyEvaluateAccessibleVariables: false);

            this.AddSettings();

            // All is true only when each required name matches at least one extension's Name,
            // ignoring case, and it is true for an empty name list. The extension list is fetched
            // again for each name checked.
            var extensionsInstalled = this.RequiredExtensionNames.All(
                n => Extensibility.ExtensionsManager.GetExtensions().Any(
                        e => e.Name.Equals(n, StringComparison.OrdinalIgnoreCase)
                     )
            );

            // After the heading, the success box holds the description and an Advanced Settings
            // link. The warning box adds a sentence joining the names: "GitHub" and "Windows SDK"
            // give: You must install the "GitHub" extension and the "Windows SDK" extension. It
            // also adds a button whose URL receives "GitHub,Windows SDK", labelled "Install
            // GitHub,Windows SDK Extension", with RefreshOnClose set.
            if (extensionsInstalled)
                this.Controls.Add(new InfoBox(InfoBoxType.Success, new H2("✓ " + this.TemplateName + " Template Applied"), new P(this.TemplateDescription, "To select a different settings template, go to ", new A(AdvancedApplicationSettingsPage.BuildUrl(this.ApplicationId), "Advanced Settings"), ".")));
            else
                this.Controls.Add(new InfoBox(InfoBoxType.Warning, new H2("✗ " + this.TemplateName + " Template Cannot be Applied"), new P("You must install the \"" + String.Join("\" extension and the \"", this.RequiredExtensionNames) + "\" extension to use this template; this is usually done from Administration > Extensions."), new P(this.TemplateDescription, "To select a different settings template, go to ", new A(AdvancedApplicationSettingsPage.BuildUrl(this.ApplicationId), "Advanced Settings"), "."), new ActionButtonContainer(new OpenModalButtonLink(InstallExtensionsPage.BuildUrl(String.Join(",", this.RequiredExtensionNames)), "Install " + String.Join(",",this.RequiredExtensionNames) + " Extension") {RefreshOnClose = true})));

            // The table is added in both cases, so missing configuration is listed even when the
            // extensions are absent.
            this.Controls.Add(
                new StyledTable(
                    new StyledTableHeaderRow("Setting", "Description", ""),
                    this.settings
                )
            );

            // Needs both conditions. The button links to CreateBuildPage for this application,
            // with null as its second argument.
            if (extensionsInstalled && this.ShowNextSteps)
                this.Controls.Add(
                    new InfoBox(InfoBoxType.Info, new H2("Next Steps: ", this.NextStepsTitle), new P("You can create a build right away if you'd like to see how this template works in action, or you can customize the settings to work for your enviornment. ", "To create a new build, go to Builds > Create New Build."), new ActionButtonContainer(new OpenModalButtonLink(CreateBuildPage.BuildUrl(this.ApplicationId, null), "Create New Build in BuildMaster")))
                );
        }

        /// <summary>
        /// Each Add helper builds its row at once, so the database lookups happen while AddSettings
        /// runs inside Initialize, and rows are appended in call order.
        /// </summary>
        protected void AddConnectionSetting(string settingsName, string credentialType, string credentialName, string credentialPurpose)
        {
            this.settings.Add(createConnectionRow(settingsName, credentialType, credentialName, credentialPurpose));
        }
        protected void AddVariableSetting(string friendlyName, string variableName, string variablePurpose)
        {
            this.settings.Add(createVariableRow(friendlyName, variableName, variablePurpose));
        }
        protected void AddPipelineSetting(string pipelineName, string pipelineDescription)
        {
            this.settings.Add(createPipelineRow(pipelineName, pipelineDescription));
        }
        protected void AddReleaseTemplateSetting(string settingsName, string templateName, string templatePurpose)
        {
            this.settings.Add(createReleaseTemplateRow(settingsName, templateName, templatePurpose));
        }
        protected void AddPlansSetting(string planName, string planPurpose)
        {
            this.settings.Add(createPlansRow(planName, planPurpose));
        }
        protected void AddBuildTriggerSetting(string triggerName, string triggerPurpose)
        {
            this.settings.Add(createBuildTriggerRow(triggerName, triggerPurpose));
        }
        protected void AddIssueSourceSetting(string purpose)
        {
            this.settings.Add(this.createIssueSourceRow(purpose));
        }
        protected void AddConfigFileSetting()
        {
            this.settings.Add(createConfigFileRow());
        }

        /// <summary>
        /// Looks the credential up by name for this application. A missing credential gives a
        /// warning label; a found one gives an edit link and a description of the resolved
        /// credential. Any exception while building the found case becomes an error label carrying
        /// the exception message.
        /// </summary>
        private StyledTableRow createConnectionRow(string settingsName, string credentialType, string credentialName, string credentialPurpose)
        {
            ISimpleControl column1, column2, column3;
            var cred = DB.Credentials_GetCredentialByName(credentialName, credentialName, this.ApplicationId);

            if (cred == null)
            {
                column1 = new InfoBlock(settingsName) { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml("A credential named \"" + credentialName  + "\" must be configured at the application or system level.");
            }
            else
            {
                try
                {
                    column1 = new ModalHyperLink(EditCredentialPage.BuildUrl(cred.Credential_Id, null, applicationId: cred.Application_Id), settingsName);
                    // The null-conditional chain covers a null result from TryCreate or from
                    // GetDescription, showing «unknown» instead.
                    var resolved = Privobex.Extensibility.Credentials.ResourceCredentials.TryCreate(cred.CredentialType_Name, cred.Credential_Name, cred.Environment_Id, cred.Application_Id, true);
                    column2 = new SimpleVirtualCompositeControl("The \"" + cred.Credential_Name + "\" resource credential is configured (", new LiteralHtml((resolved?.GetDescription()?.ToHtml() ?? "«unknown»")), ") to " + credentialPurpose + ".");
                }
                catch(Exception ex)
                {
                    // Overwrites the edit link already assigned in the try block, so a failure
                    // after that point still shows a plain error label.
                    column1 = new InfoBlock(settingsName) { BlockType = InfoBlockType.Error, Solid = false };
                    column2 = new SimpleVirtualCompositeControl("Error reading credential:", ex.Message);
                }
            }
            // The Credentials link carries the Applications_View task and points at the
            // application's credential overview, whichever branch ran above.
            column3 = new Privobex.BuildMaster.Web.Controls.SecuredLink { Text = "Credentials", Href = ApplicationCredentialsOverviewPage.BuildUrl(ApplicationId), Tasks = new[] { Security.BuildMasterSecuredTask.Applications_View } };

            return new StyledTableRow(column1, column2, column3);
        }
        private StyledTableRow createVariableRow(string friendlyName, string variableName, string variablePurpose)
        {
            ISimpleControl column1, column2, column3;
            // Picks the first variable whose name equals variableName, ignoring case; for example,
            // jenkinsjobname matches JenkinsJobName. When one is found, the label opens that
            // variable's editor and the variable itself fills the description cell.
            var var = applicationVariables.FirstOrDefault(v => v.Name.Name.Equals(variableName, StringComparison.OrdinalIgnoreCase));

            if (var == null)
            {
                column1 = new InfoBlock(friendlyName) { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml("$" + variableName + " must be created to " + variablePurpose + ".");
            }
            else
            {
                column1 = new ModalHyperLink(CreateOrEditVariablePage.BuildUrl(var.Id), friendlyName);
                column2 = new SimpleVirtualCompositeControl(var);
            }
            column3 = new Privobex.BuildMaster.Web.Controls.SecuredLink { Text = "Variables", Href = EditApplicationPage.BuildUrl(ApplicationId), Tasks = new[] { Security.BuildMasterSecuredTask.Applications_View } };

            return new StyledTableRow(column1, column2, column3);
        }
        private StyledTableRow createPipelineRow(string pipelineName, string pipelineDescription)
        {
            ISimpleControl column1, column2, column3;
            // Takes the first of this application's pipelines whose name matches, ignoring case.
            // Both label branches append " Pipeline" to the name the caller passed, not to the
            // stored name.
            var pipeline = DB.Pipelines_GetPipelines(this.ApplicationId ).FirstOrDefault(p => p.Pipeline_Name.Equals(pipelineName, StringComparison.OrdinalIgnoreCase));

            if (pipeline == null)
            {
                column1 = new InfoBlock(pipelineName + " Pipeline") { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml("A pipeline named \"" + pipelineName + "\" must be created to " + pipelineDescription + ".");
            }
            else
            {
                column1 = new A(PipelineDetailsPage.BuildUrl(pipeline.Pipeline_Id), pipelineName + " Pipeline");
                column2 = new LiteralHtml("The \"" + pipelineName + "\" pipeline will " + pipelineDescription + ".");
            }

            column3 = new Privobex.BuildMaster.Web.Controls.SecuredLink { Text = "Pipelines", Href = Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Pipelines.ApplicationPipelinesOverviewPage.BuildUrl(this.ApplicationId), Tasks = new[] { Security.BuildMasterSecuredTask.Pipelines_View }, ApplicationId = this.ApplicationId };

            return new StyledTableRow(column1, column2, column3);
        }
        private StyledTableRow createReleaseTemplateRow(string settingsName, string templateName, string templatePurpose)
        {
            ISimpleControl column1, column2, column3;
            // Fetches the template by application and name in one call, so how the name is matched
            // depends on that query. The caller's settingsName labels the row, while templateName
            // appears in the text.
            var template = DB.ReleaseTemplates_GetTemplateByName(this.ApplicationId, templateName);

            if (template == null)
            {
                column1 = new InfoBlock(settingsName) { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml($"A release template named \"{templateName}\" must be created to {templatePurpose}.");
            }
            else 
            {
                column1 = new A(EditReleaseTemplatePage.BuildUrl(this.ApplicationId, template.ReleaseTemplate_Id), settingsName);
                column2 = new LiteralHtml("The \"" + templateName + "\" release template will " + templatePurpose + ".");
            }

            column3 = new Privobex.BuildMaster.Web.Controls.SecuredLink { Text = "Release Templates", Href = ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId), Tasks = new[] { Security.BuildMasterSecuredTask.Releases_View }, ApplicationId = this.ApplicationId };

            return new StyledTableRow(column1, column2, column3);
        }
        private StyledTableRow createPlansRow(string planName, string planPurpose)
        {
            ISimpleControl column1, column2, column3;
            // Only deployment plans with a non-null Application_Id are considered, and the first
            // whose name matches, ignoring case, wins. The found label uses the stored Plan_Name,
            // so its casing can differ from the planName used in the description.
            var plan = DB.Plans_GetPlans(this.ApplicationId , Data.Domains.PlanTypes.Deployment).Where(p => p.Application_Id != null).FirstOrDefault(p => p.Plan_Name.Equals(planName, StringComparison.OrdinalIgnoreCase));

            if (plan == null)
            {
                column1 = new InfoBlock(planName + " Plan") { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml("A plan named \"" + planName + "\" must be created to " + planPurpose + ".");
            }
            else
            {
                column1 =  new PopupHyperlink(PlanEditorPage.BuildUrl(plan.Plan_Id, RaftItemType.DeploymentPlan, plan.Plan_Name), plan.Plan_Name + " Plan");
                column2 = new LiteralHtml("The \"" + planName + "\" plan will " + planPurpose + ".");
            }
            column3 = new Privobex.BuildMaster.Web.Controls.SecuredLink { Text = "Plans", Href = Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans.ApplicationPlansOverviewPage.BuildUrl(this.ApplicationId), Tasks = new[] { Security.BuildMasterSecuredTask.Plans_View }, ApplicationId = this.ApplicationId };

            return new StyledTableRow(column1, column2, column3);
        }
        private StyledTableRow createBuildTriggerRow(string triggerName, string triggerPurpose)
        {
            ISimpleControl column1, column2, column3;

            // Searches both webhooks and repository monitors for one that belongs to this
            // application and has the trigger's name. The warning appears only when neither
            // exists.
            var webhook = DB.Webhooks_GetWebhooks(true).FirstOrDefault(wh => wh.Application_Id.Equals(this.ApplicationId) && wh.Webhook_Name.Equals(triggerName, StringComparison.OrdinalIgnoreCase));
            var rm = DB.RepositoryMonitors_GetRepositoryMonitors(true).FirstOrDefault(m => m.Application_Id.Equals(this.ApplicationId) && m.RepositoryMonitor_Name.Equals(triggerName, StringComparison.OrdinalIgnoreCase));

            if (webhook == null && rm == null)
            {
                column1 = new InfoBlock("Build Trigger") { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml("A build trigger named \"" + triggerName + "\" must be created to " + triggerPurpose + ".");
            }
            else
            {
                // Prefers a repository monitor when both kinds match; the webhook link is used
                // only when no monitor matched.
                if (rm != null)
                    column1 = new ModalHyperLink(EditRepositoryMonitorPage.BuildUrl(rm.RepositoryMonitor_Id), "Build Trigger");
                else
                    column1 = new ModalHyperLink(EditWebhookPage.BuildUrl(webhook.Webhook_Id), "Build Trigger");

                column2 = new LiteralHtml("The \"" + triggerName + "\" build trigger will " + triggerPurpose + ".");
            }
            column3 = new A(ApplicationAutomaticBuildTriggersPage.BuildUrl(ApplicationId), "Triggers");

            return new StyledTableRow(column1, column2, column3);
        }
        private StyledTableRow createIssueSourceRow(string purpose)
        {
            ISimpleControl column1, column2, column3;
            // Takes the first issue source tied to this application, whatever its name; only the
            // caller's purpose text feeds the description.
            var issueSource = DB.IssueSources_GetIssueSources(null).FirstOrDefault(i => this.ApplicationId == i.Application_Id);

            if (issueSource == null)
            {
                column1 = new InfoBlock("Issue Source") { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml("An issue source must be created to " + purpose + ".");
            }
            else
            {
                column1 = new ModalHyperLink(EditIssueSourcePage.BuildUrl(issueSource.IssueSource_Id), "Issue Source");
                column2 = new LiteralHtml("This issue source will " + purpose + ".");
            }
            column3 = new A(IssuesOverviewPage.BuildUrl(ApplicationId), "Issues");

            return new StyledTableRow(column1, column2, column3);
        }
        private StyledTableRow createConfigFileRow(string configFileName = null, string configFilePurpose = null)
        {
            ISimpleControl column1, column2, column3;
            // Takes the first of the application's configuration files, and the found label shows
            // that file's path. A missing file gives a warning that one should be created, rather
            // than must.
            var configFile = DB.ConfigurationFiles_GetConfigurationFiles(this.ApplicationId).ConfigurationFiles_Extended.FirstOrDefault();

            if (configFile == null)
            {
                column1 = new InfoBlock("Configuration File") { BlockType = InfoBlockType.Warning, Solid = false };
                column2 = new LiteralHtml("An application configuration file should be created to manage environment-specific settings after deploying your application.");
            }
            else
            {
                column1 = new PopupHyperlink(EditConfigurationFilePage.BuildUrl(configFile.ConfigurationFile_Id), configFile.FilePath_Text);
                column2 = new LiteralHtml("This file stores environment-specific settings after deploying your application.");
            }
            column3 = new A(ConfigurationFileOverviewPage.BuildUrl(this.ApplicationId), "Configuration Files");

            return new StyledTableRow(column1, column2, column3);
        }

        /// <summary>
        /// Runs once from Initialize; overrides call the Add helpers in the order their rows should
        /// appear.
        /// </summary>
        protected abstract void AddSettings();
    }
}
