/*
 * Renders the administration dashboard for legacy features. It shows when the detection job last
 * ran and offers a button that queues a new run. Once a run exists, it lists each legacy feature
 * with its in-use status from BuildMasterConfig.Legacy, plus links to migrate, delete or read
 * more. The page only reads the flags and the last run's id from configuration. The detection
 * itself happens in a separate manual execution started from the button, so the table is only as
 * current as that last run.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.ManualExecutions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Extensions;
using Privobex.BuildMaster.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web.Context;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Tables;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.LegacyFeatures
{
    /// <summary>
    /// The page is served at a fixed canonical address and only to users allowed to manage system
    /// settings.
    /// </summary>
    [CanonicalUrl("/administration/legacy")]
    [PageTitle("Legacy Features Dashboard")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemSettings)]
    internal sealed class LegacyFeaturesOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Base of every 'learn more' link; each table row appends its own fragment anchor.
        /// </summary>
        private const string KbArticleUrl = "https://docs.vendor.example/docs/buildmaster/installation-and-maintenance/legacy-features";

        /// <summary>
        /// Gives other pages this page's address without hard-coding it.
        /// </summary>
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<LegacyFeaturesOverviewPage>();

        protected override void CreateChildControls()
        {
            this.IncludeClientResource(this.GetSideBySideStyleSheetResource());

            // The cache is dropped first so the legacy flags and last execution id reflect what
            // the most recent detection run stored, not a stale copy.
            BuildMasterConfig.InvalidateCache();
            // This is null when no detection run is recorded, which selects the short first-run
            // view below.
            var lastResult = DB.Executions_GetManualExecution(BuildMasterConfig.Legacy.LastExecutionId);

            // The action runs on postback. It persists a new manual execution whose configuration
            // is the serialized detector and asks the service to run the execution dispatcher so
            // the job gets processed. It then redirects to that execution's progress page.
            var checkButton = new PostBackButtonLink(
                "Detect Legacy Features",
                new Action(() =>
                {
                    var executer = new LegacyFeatureDetectionExecution();
                    int id = DB.Executions_CreateManualExecution(
                        ExecutionType_Name: "Detect Legacy Features",
                        Execution_Configuration: executer.SerializeToPersistedObjectXml()
                    ).Value;

                    ServiceUtil.RunExecuter("Execution Dispatcher");
                    this.RedirectAndCompleteRequest(ExecutionInProgressPage.BuildUrl(id));
                })
            );

            // The intro paragraph links to the help article in a new tab; status content is
            // appended to this container afterwards.
            var content = new ContentContainer(
                new P("This page serves as a detection mechanism with guidance on removing all legacy features from BuildMaster. For complete ",
                "reference, all legacy features are documented in the BuildMaster Legacy Features knowledge base article: ",
                new A(KbArticleUrl, KbArticleUrl) { Target = "_blank" })
            );

            this.MainContent.Add(
                new SimpleAdministrationBanner("Legacy Features Overview"),
                content
            );

            // With no previous run there is no status to show. Only a warning is rendered, and the
            // feature table is skipped.
            if (lastResult == null)
            {
                // The detect button sits inside the warning so the first run can be started from
                // here.
                content.Controls.Add(InfoBox.Warning(new P("The legacy feature checker has not been run."), new ActionButtonContainer(checkButton)));
                return;
            }

            // A run older than one day counts as stale. For example, a run started 30 hours ago
            // turns the box below into a warning, while one from 3 hours ago keeps it
            // informational.
            var needsRerun = DateTime.UtcNow.Subtract(lastResult.Start_Date) > TimeSpan.FromDays(1);

            // Once a previous run exists, the button reads 'Detect Legacy Features Again'.
            checkButton.InnerText += " Again";

            // Shows the run's start time both as a formatted UTC time and relative to now, next to
            // the rerun button and a link to that execution's full log.
            content.Controls.Add(
                new InfoBox(
                    new P("The legacy feature checker was last run on " + WUtil.FormatUtcDateTime(lastResult.Start_Date) + " (" + AH.RelativeDate(DateTime.UtcNow, lastResult.Start_Date) + ")."),
                    new ActionButtonContainer(
                        checkButton,
                        new ButtonLink(ExecutionDetailsPage.BuildUrl(lastResult.Execution_Id), "View Full Log") { Class = "button solid grey" }
                    )
                )
                {
                    BoxType = needsRerun ? InfoBoxType.Warning : InfoBoxType.Information
                }
            );

            // The table has one row per legacy feature, and each status is the flag the last
            // detection run stored. Only two rows carry extra actions: extension configurations
            // get a delete link and variable syntax gets a migrate link for configuration files.
            // Variable syntax passes null as its flag, so that row always shows 'Unknown'.
            content.Controls.Add(
                new StyledTable(
                    new StyledTableHeaderRow(
                        "Legacy Feature",
                        "Description",
                        "Status",
                        ""
                    ),
                    CreateLegacyFeatureRow(
                        "Deployment Plans",
                        "OtterScript plans replace legacy deployment plans",
                        BuildMasterConfig.Legacy.DeploymentPlans,
                        "#plans"
                    ),
                    CreateLegacyFeatureRow(
                        "Agents",
                        "The Privobex Agent replaces the legacy TCP and IIS agents",
                        BuildMasterConfig.Legacy.Agents,
                        "#agents"
                    ),
                    CreateLegacyFeatureRow(
                        "Server Groups/Pools",
                        "Server roles replace server groups, and resource pools replace server pools",
                        BuildMasterConfig.Legacy.ServerGroups,
                        "#server-groups"
                    ),
                    CreateLegacyFeatureRow(
                        "Extension Configurations",
                        "Configuration variables and resource credentials replace extension configuration",
                        BuildMasterConfig.Legacy.ExtensionConfigurations, 
                        "#extension-configurations",
                        deleteUrl: DeleteExtensionConfigurationsPage.BuildUrl()
                    ),
                    CreateLegacyFeatureRow(
                        "Build Importers",
                        "OtterScript plans & tool-specific operations replace build importers",
                        BuildMasterConfig.Legacy.BuildImporters, 
                        "#build-importers"
                    ),
                    CreateLegacyFeatureRow(
                        "Source Control Providers",
                        "Resource credentials & tool-specific operations replace source control providers",
                        BuildMasterConfig.Legacy.SourceControlProviders, 
                        "#source-control-providers"
                    ),
                    CreateLegacyFeatureRow(
                        "Source Control Triggers",
                        "Repository monitors & webhooks replace SCM-triggered builds",
                        BuildMasterConfig.Legacy.ScmTriggers, 
                        "#scm-triggers"
                    ),
                    CreateLegacyFeatureRow(
                        "URL Build Triggers",
                        "Release & build API replaces URL build triggers",
                        BuildMasterConfig.Legacy.UrlTriggers, 
                        "#url-triggers"
                    ),
                    CreateLegacyFeatureRow(
                        "Recurring Builds",
                        "Scheduled jobs replace recurring build schedules",
                        BuildMasterConfig.Legacy.RecurringBuilds, 
                        "#recurring-builds"
                    ),
                    CreateLegacyFeatureRow(
                        "Issue Tracking Providers",
                        "Resource credentials & issue sources replace issue tracking providers",
                        BuildMasterConfig.Legacy.IssueTrackingProviders, 
                        "#issue-tracking-providers"
                    ),
                    CreateLegacyFeatureRow(
                        "Non-template Variables",
                        "Multi-scoped configuration variables replace non-template variables",
                        BuildMasterConfig.Legacy.Variables, 
                        "#variables"
                    ),
                    CreateLegacyFeatureRow(
                        "Template Variables",
                        "Release templates replace template variables",
                        BuildMasterConfig.Legacy.TemplateVariables, 
                        "#template-variables"
                    ),
                    CreateLegacyFeatureRow(
                        "Scripts",
                        "PowerShell & Shell script assets replace PowerShell and Shell scripts",
                        BuildMasterConfig.Legacy.Scripts, 
                        "#scripts"
                    ),
                    CreateLegacyFeatureRow(
                        "Change Controls",
                        "Issues, Notes, or Otter replaces Change Controls",
                        BuildMasterConfig.Legacy.ChangeControls, 
                        "#change-controls"
                    ),
                    CreateLegacyFeatureRow(
                        "Extensions",
                        "Extensions without Legacy suffix",
                        BuildMasterConfig.Legacy.Extensions, 
                        "#extensions"
                    ),
                    CreateLegacyFeatureRow(
                        "Variable Syntax",
                        "%-style variable syntax is replaced with the OtterScript $-style variable syntax. Configuration files can be automatically migrated, but all other usages must be manually migrated.",
                        null, 
                        "#variable-syntax",
                        migrateUrl: MigrateConfigurationFilesPage.BuildUrl()
                    )
                )
                {
                    Class = "features"
                }
            );
        }

        /// <summary>
        /// exists picks the status badge: true gives an 'In-use' warning, false gives 'OK' and null
        /// gives 'Unknown'. The migrate and delete links, each with its trailing ' | ' separator,
        /// are shown only when their URL is given. A row with neither, such as Agents, shows just
        /// 'learn more', pointing at KbArticleUrl plus '#agents'.
        /// </summary>
        private StyledTableRow CreateLegacyFeatureRow(string name, string description, bool? exists, string kbAnchor, string migrateUrl = null, string deleteUrl = null)
        {
            return new StyledTableRow(
                name,
                description,
                exists == true ? InfoBlock.Warning("In-use") : exists == false ? InfoBlock.Success("OK") : InfoBlock.Unknown("Unknown"),
                new ActionButtonContainer(
                    new ModalHyperLink(migrateUrl, "migrate") { Visible = migrateUrl != null },
                    new Span(" | ") { Visible = migrateUrl != null },
                    new ModalHyperLink(deleteUrl, "delete") { Visible = deleteUrl != null },
                    new Span(" | ") { Visible = deleteUrl != null },
                    new A(KbArticleUrl + kbAnchor, "learn more") { Target = "_blank" }
                )
            );
        }
    }
}
