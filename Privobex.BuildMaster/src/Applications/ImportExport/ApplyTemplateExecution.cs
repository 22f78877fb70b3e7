/*
 * Applies a packaged template from a zip archive to the existing application named by
 * ApplicationId. PerformImportAsync reads optional counts, opens one database context and a raft
 * for the application, then runs each step enabled in the overrides in a fixed order, each in its
 * own child log scope. A database-backed raft shares that context and is not committed on its own;
 * any other raft is committed only after every enabled step succeeds. A failing step stops the
 * rest and is logged as "Import failed.", and the application cache is invalidated afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.SetupTemplates;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications.ImportExport
{
    public sealed class ApplyTemplateExecution : ImportApplicationExecutionBase, IApplicationGeneralExecution
    {
        /// <summary>
        /// The factory runs on first access, so changing Overrides after GetOverrides has been
        /// called has no effect; a null Overrides falls back to a new instance with every part
        /// enabled. PublicationOnly lets concurrent first readers each run the factory, but only
        /// one result is kept.
        /// </summary>
        private readonly Lazy<ApplyTemplateOverrides> overrides;

        public ApplyTemplateExecution()
        {
            overrides = new Lazy<ApplyTemplateOverrides>(() => this.Overrides ?? new ApplyTemplateOverrides(), LazyThreadSafetyMode.PublicationOnly);
        }

        [Persistent]
        public int ApplicationId { get; set; }

        [Persistent]
        public ApplyTemplateOverrides Overrides { get; set; }

        protected override int TargetApplicationId => this.ApplicationId;

        /// <summary>
        /// Every imported record is stamped "SYSTEM" and the current UTC time, whatever author and
        /// time the package carries.
        /// </summary>
        protected override string GetModifiedBy(string modified)
        {
            return "SYSTEM";
        }

        protected override DateTimeOffset GetModifiedOn(DateTimeOffset? modified)
        {
            return DateTimeOffset.UtcNow;
        }

        protected override async Task PerformImportAsync(ZipArchive zip, IGeneralExecutionContext context)
        {
            try
            {
                // Any exception while reading counts.json is swallowed, leaving counts unchanged;
                // a null result becomes an empty ListCounts.
                this.counts = ReadJson<ListCounts>(zip, "counts.json") ?? new ListCounts();
            }
            catch
            {
            }

            using (var db = new Context { Timeout = 1000 })
            {
                RaftRepository2 raft = null;

                // Runs one database step in a child log scope. Expected failures
                // (ExecutionFailureException or cancellation) log only their message, anything
                // else its full text, and the exception is rethrown so the outer catch skips the
                // remaining steps.
                async Task RunOperationAsync(string logScope, Func<ScopedExecutionLog, Context, ZipArchive, Task> importAsync)
                {
                    using (var log = context.Log.CreateChildScope(logScope))
                    {
                        try
                        {
                            await importAsync(log, db, zip);
                        }
                        catch (Exception ex)
                        {
                            if (ex is ExecutionFailureException || ex is OperationCanceledException)
                                log.LogError(ex.Message);
                            else
                                log.LogError(ex.ToString());
                            throw;
                        }
                    }
                }

                // Same as RunOperationAsync but hands over the raft; raft is a captured local read
                // at call time, so it must be assigned before any raft step runs.
                async Task RunRaftOperationAsync(string logScope, Func<ScopedExecutionLog, RaftRepository2, ZipArchive, Task> importAsync)
                {
                    using (var log = context.Log.CreateChildScope(logScope))
                    {
                        try
                        {
                            await importAsync(log, raft, zip);
                        }
                        catch (Exception ex)
                        {
                            if (ex is ExecutionFailureException || ex is OperationCanceledException)
                                log.LogError(ex.Message);
                            else
                                log.LogError(ex.ToString());
                            throw;
                        }
                    }
                }

                try
                {
                    raft = await Factory.CreateApplicationRaftAsync(this.ApplicationId); // Factory is a static class here

                    bool commitRaft = true;
                    // A database raft writes through the same context as the other steps, so it
                    // needs no separate CommitAsync.
                    if (raft is DatabaseRaftRepository2 dbRaft)
                    {
                        dbRaft.DbContext = db;
                        commitRaft = false;
                    }

                    // Steps run in this order: configuration, pipelines, release templates,
                    // scripts, repository monitors, webhooks, setup template, each only if its
                    // override flag is true.
                    if (this.GetOverrides().ApplicationConfiguration)
                        await RunOperationAsync("Import Application Configuration", this.ImportApplicationConfiguration);
                    if (this.GetOverrides().Pipelines)
                        await RunRaftOperationAsync("Import Pipelines", this.ImportPipelines);
                    if (this.GetOverrides().ReleaseTemplates)
                        await RunRaftOperationAsync("Import Release Templates", this.ImportReleaseTemplates);
                    // The single Scripts flag covers both plans and script assets.
                    if (this.GetOverrides().Scripts)
                    {
                        await RunRaftOperationAsync("Import Plans", this.ImportPlans);
                        await RunRaftOperationAsync("Import Script Assets", this.ImportScriptAssets);
                    }

                    if (this.GetOverrides().RepositoryMonitors)
                        await RunOperationAsync("Import Repository Monitors", this.ImportRepositoryMonitors);
                    if (this.GetOverrides().Webhooks)
                        await RunOperationAsync("Import Webhooks", this.ImportWebhooks);
                    if (this.GetOverrides().SetupTemplate)
                        await RunOperationAsync("Import Setup Template", this.ImportSetupTemplate);

                    // Reached only when no step threw, so a failed import never commits a
                    // non-database raft.
                    if (commitRaft)
                        await raft.CommitAsync(null);
                }
                catch
                {
                    // The exception is not rethrown, so a failed import ends the execution
                    // normally with only this log entry.
                    context.Log.LogError("Import failed.");
                }
                finally
                {
                    // Null when CreateApplicationRaftAsync itself failed.
                    raft?.Dispose();
                }
            }

            // Runs after the context is disposed, on success and after a logged failure alike.
            ApplicationCache.Invalidate();
        }

        /// <summary>
        /// Reads upack.json from the archive root and app.json, records the package name, version,
        /// tags and icon in the advanced configuration, and saves the application again with its
        /// current name, description, group and number schemes, so only the advanced settings
        /// change. Variables and value renderers from the package are then created or updated one
        /// at a time.
        /// </summary>
        private async Task ImportApplicationConfiguration(ScopedExecutionLog log, Context db, ZipArchive zip)
        {
            this.currentOperation = "Importing application configuration...";

            var upack = ReadRootJson<MinimalUpackData>(zip, "upack.json");

            var imported = ReadJson<ExportedApplication>(zip, "app.json");
            imported.AdvancedConfiguration.ImportedPackageName = upack.Name;
            imported.AdvancedConfiguration.ImportedPackageVersion = upack.Version;
            imported.AdvancedConfiguration.ImportedPackageTags = upack.Tags;
            imported.AdvancedConfiguration.ImportedPackageIconUrl = upack.Icon;

            (IList<Applications_Extended> apps, _) = await db.Applications_GetApplicationAsync(this.ApplicationId);
            var app = apps.FirstOrDefault();

            await db.Applications_EditApplicationAsync(
                Application_Id: this.ApplicationId,
                Application_Name: app.Application_Name,
                Application_Description: app.Application_Description,
                ApplicationGroup_Id: app.ApplicationGroup_Id,
                ReleaseNumber_Scheme: app.ReleaseNumber_Scheme_Name,
                BuildNumber_Scheme: app.BuildNumber_Scheme_Name,
                AdvancedSettings_Xml: Persistence.SerializeToPersistedObjectXml(imported.AdvancedConfiguration)
            );

            foreach (var variable in imported.Variables)
            {
                // The variable value is stored as its UTF-8 bytes; the Sensitive and Evaluate
                // flags are cast to nullable YNIndicator.
                await db.Variables_CreateOrUpdateVariableAsync(
                    Variable_Name: variable.Name,
                    Variable_Type: variable.Type,
                    Value_Xml: PrivobexLib.UTF8Encoding.GetBytes(variable.Value),
                    Application_Id: this.ApplicationId,
                    Sensitive_Indicator: (YNIndicator?)variable.Sensitive,
                    Evaluate_Indicator: (YNIndicator?)variable.Evaluate
                );
            }

            foreach (var renderer in imported.VariableValueRenderers)
            {
                // Renderers are saved for this application together with its group, never for a
                // server.
                await db.VariableValueRenderers_CreateOrUpdateVariableValueRendererAsync(
                    VariableName: renderer.VariableName,
                    RenderExpression: renderer.RenderExpression,
                    Application_Id: this.ApplicationId,
                    ApplicationGroup_Id: app.ApplicationGroup_Id,
                    Server_Id: null
                );
            }
        }

        /// <summary>
        /// Chooses the outcome from the application's configured template name, the template in
        /// setup-template.json and any stored template of that name: no name means nothing to do;
        /// no packaged template only warns when none is stored either; no stored template creates
        /// one marked built-in; identical XML leaves it alone; differing XML overwrites it only
        /// when the name starts with "Privobex.", and otherwise warns.
        /// </summary>
        private async Task ImportSetupTemplate(ScopedExecutionLog log, Context db, ZipArchive zip)
        {
            this.currentOperation = "Importing Setup Template...";

            (IList<Applications_Extended> apps, _) = await db.Applications_GetApplicationAsync(this.ApplicationId);
            var app = apps.FirstOrDefault();

            var setupTemplateName = ApplicationConfiguration.TryCreate(app)?.QuickSettingsTemplateName;
            if (string.IsNullOrWhiteSpace(setupTemplateName))
            {
                log.LogDebug("No Setup Template is configured for the application.");
                return;
            }

            var embeddedTemplate = ReadJson<SetupTemplate>(zip, "setup-template.json");

            var existingTemplate = await db.SetupTemplates_GetSetupTemplateByNameAsync(setupTemplateName);

            if (embeddedTemplate == null)
            {
                log.LogDebug("No Setup Template is embedded in the package.");

                if (existingTemplate == null)
                {
                    log.LogWarning("A Setup Template is specified, but does not exist in the package or in the system:" + setupTemplateName);
                }

                return;
            }

            // Serialized first so it can be compared as text with the stored configuration.
            var newTemplateConfig = Persistence.SerializeToPersistedObjectXml(embeddedTemplate);

            if (existingTemplate == null)
            {
                log.LogDebug("Creating Setup Template: " + setupTemplateName);

                await db.SetupTemplates_CreateOrUpdateSetupTemplateAsync(
                    setupTemplateName,
                    newTemplateConfig,
                    isBuiltIn: true,
                    setupTemplate_Id: null
                );
                return;
            }

            // Exact, case-sensitive comparison of the serialized XML; any formatting difference
            // counts as a mismatch.
            if (newTemplateConfig == existingTemplate.SetupTemplate_Configuration)
            {
                log.LogDebug("Setup Template already exists and matches the packaged Setup Template: " + setupTemplateName);
            }
            else
            {
                // Case-insensitive prefix test, so "privobex.Foo" is updated too; passing the
                // existing id updates that row instead of adding one.
                if (setupTemplateName.StartsWith("Privobex.", StringComparison.OrdinalIgnoreCase))
                {
                    log.LogDebug($"Setup Template \"{setupTemplateName}\" already exists and will be automatically updated because it's a built-in template.");
                    await db.SetupTemplates_CreateOrUpdateSetupTemplateAsync(
                        setupTemplateName,
                        newTemplateConfig,
                        isBuiltIn: true,
                        setupTemplate_Id: existingTemplate.SetupTemplate_Id
                    );
                    return;
                }

                log.LogWarning($"Setup Template \"{setupTemplateName}\"  already exists but does not match the packaged Setup Template. Delete or rename your existing Setup Template to import this one.");
            }

            // Logged both when the XML matched and when a differing template was left as it was.
            log.LogDebug("Existing Setup Template was not altered");
        }

        /// <summary>
        /// Returns the overrides resolved once by the lazy field.
        /// </summary>
        private ApplyTemplateOverrides GetOverrides()
        {
            return this.overrides.Value;
        }
    }
}
