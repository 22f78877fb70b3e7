/*
 * Imports an exported application from a zip archive into the database and the application's raft.
 * PerformImportAsync opens one database context, loads the environment list and the optional
 * progress counts, and then runs each import step in a fixed order. Each step runs inside its own
 * child log scope, reads one JSON entry from the zip and writes rows or raft items. The steps pass
 * state through instance fields: the application id set first, then maps from exported release
 * numbers, release/build pairs, promotion ids and execution ids to the new ids, so the history
 * steps depend on running in this order. If any step throws and the application was newly created
 * by this run, its data and raft items are purged, and the failure is logged rather than rethrown.
 */
using System.IO.Compression;
using System.Text;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.Extensibility.RaftRepositories;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// The Persistent properties are the options for one import. The private fields are per-run lookup
/// maps, and each map is replaced by the step that fills it.
/// </summary>
public sealed class ImportApplicationExecution : ImportApplicationExecutionBase
{
    /// <summary>
    /// Zero until ImportApplication assigns it. The cleanup path checks for non-zero before purging
    /// anything.
    /// </summary>
    private int applicationId;
    /// <summary>
    /// True only when ImportApplication inserted a new application, so cleanup never purges an
    /// existing application that was being merged.
    /// </summary>
    private bool applicationCreated;
    /// <summary>
    /// Resolves exported environment names to local ids for credentials, configuration file
    /// instances, privileges and executions.
    /// </summary>
    private EnvironmentList environments;
    /// <summary>
    /// Built case-insensitively by ImportReleases, mapping release numbers to new release ids.
    /// Builds and change scripts read it, so it must be filled before they run.
    /// </summary>
    private SortedList<string, int> releases;
    /// <summary>
    /// The key is a release number and build number pair. SortedList orders and matches keys
    /// through ReleaseBuild.CompareTo, which ignores case.
    /// </summary>
    private SortedList<ReleaseBuild, int> builds;
    /// <summary>
    /// Maps exported promotion ids to the new ids. ImportExecutions reads it.
    /// </summary>
    private SortedList<int, int> promotions;
    /// <summary>
    /// Maps exported execution ids to the new ids. Log scopes, log entries and artifacts read it.
    /// </summary>
    private SortedList<int, int> executions;

    [Persistent]
    public string ApplicationName { get; set; }
    [Persistent]
    public bool CreateMissingEnvironments { get; set; } = false;
    [Persistent]
    public bool ImportHistory { get; set; }
    [Persistent]
    public OverwriteBehavior OverwriteBehavior { get; set; } = OverwriteBehavior.DoNotOverwrite;
    [Persistent]
    public bool Clone { get; set; } = false;
    [Persistent]
    public string RaftName { get; set; }

    /// <summary>
    /// Returns zero until ImportApplication has run.
    /// </summary>
    protected override int TargetApplicationId => this.applicationId;

    protected override async Task PerformImportAsync(ZipArchive zip, IGeneralExecutionContext context)
    {
        // The same context is passed to every step and, for a database raft, attached to the raft,
        // so the steps and the raft writes go through one context.
        using (var db = new Context { Timeout = 1000 })
        {
            // Declared outside the try so the cleanup and finally blocks can reach it. It stays
            // null if ImportApplication fails.
            RaftRepository2 raft = null;

            // Runs one step in a child log scope. Execution failures and cancellations are logged
            // by message only, and other exceptions with their full text. The exception is then
            // rethrown, which stops the remaining steps and reaches the outer cleanup.
            async Task PerformScope(string logScope, Func<ScopedExecutionLog, Context, ZipArchive, Task> importAsync)
            {
                using var log = context.Log.CreateChildScope(logScope);
                try
                {
                    await importAsync(log, db, zip);
                }
                catch (Exception ex)
                {
                    if (ex is ExecutionFailureException or OperationCanceledException)
                        log.LogError(ex.Message);
                    else
                        log.LogError(ex.ToString());

                    throw;
                }
            }

            // Same wrapper as PerformScope, but it passes the raft. It reads the captured raft
            // variable when it is called, so it only works after the raft has been assigned below.
            async Task PerformScopeRaft(string logScope, Func<ScopedExecutionLog, RaftRepository2, ZipArchive, Task> importAsync)
            {
                using var log = context.Log.CreateChildScope(logScope);
                try
                {
                    await importAsync(log, raft, zip);
                }
                catch (Exception ex)
                {
                    if (ex is ExecutionFailureException or OperationCanceledException)
                        log.LogError(ex.Message);
                    else
                        log.LogError(ex.ToString());

                    throw;
                }
            }

            // Loaded before any step because several steps index this list by environment name.
            this.environments = await EnvironmentList.CreateAsync(db, this.CreateMissingEnvironments);

            try
            {
                // The counts only drive the progress percentage. A null result falls back to empty
                // counts, and any read error is swallowed.
                this.counts = ReadJson<ListCounts>(zip, "counts.json") ?? new ListCounts();
            }
            catch
            {
                // Do not fail the import if the counts file is missing. This is used to show a progress bar, but progress is optional.
            }

            try
            {
                // This step must be first because it sets applicationId, which the raft factory
                // and every later step use.
                await PerformScope("Import Application", this.ImportApplication);

                raft = await Factory.CreateApplicationRaftAsync(this.applicationId);
                bool commitRaft = true;
                // A database raft is given the shared context and is not committed separately
                // here. Any other raft type is committed once after all steps succeed.
                if (raft is DatabaseRaftRepository2 dbRaft)
                {
                    dbRaft.DbContext = db;
                    commitRaft = false;
                }

                await PerformScope("Import Credentials", this.ImportCredentials);
                await PerformScope("Import Secure Resources", this.ImportSecureResources);
                await PerformScope("Import Configuration Files", this.ImportConfigFiles);
                await PerformScopeRaft("Import Pipelines", this.ImportPipelines);
                // The order inside this block matters: builds look up releases, promotions look up
                // builds, and executions look up promotions. Change scripts need the release map,
                // and artifacts need both the build and execution maps. Issues look up their
                // releases in the database instead.
                if (this.ImportHistory)
                {
                    await PerformScope("Import Releases", this.ImportReleases);
                    await PerformScope("Import Builds", this.ImportBuilds);
                    await PerformScope("Import Promotions", this.ImportPromotions);
                    await PerformScope("Import Executions", this.ImportExecutions);
                    await PerformScope("Import Database Change Scripts", this.ImportChangeScripts);
                    await PerformScope("Import Issues", this.ImportIssues);
                    await PerformScope("Import Build Artifact Metadata", this.ImportArtifacts);
                }
                // Plans, templates, script assets and build files go into the raft rather than the
                // database context.
                await PerformScopeRaft("Import Plans", this.ImportPlans);
                await PerformScopeRaft("Import Text Templates", this.ImportTextTemplates);
                await PerformScopeRaft("Import Script Assets", this.ImportScriptAssets);
                await PerformScopeRaft("Import Build Files", this.ImportBuildFiles);
                await PerformScope("Import Privileges", this.ImportPrivileges);
                await PerformScope("Import Repository Monitors", this.ImportResourceMonitors);

                // Commit any changes to the raft
                if (commitRaft)
                {
                    try
                    {
                        // The commit happens only after every step has succeeded, so a failed step
                        // leaves nothing committed from this raft.
                        await raft.CommitAsync(
                            this.CreatedByUser,
                            CancellationToken.None
                        );
                    }
                    catch (Exception ex)
                    {
                        LogSink.LogError(context.Log, $"An unexpected error occurred while committing changes to the raft: {ex.Message}", ex);
                        // Rethrown so the outer handler can purge a newly created application.
                        throw;
                    }
                }
            }
            catch(Exception)
            {
                // Cleanup runs only if ImportApplication created a new application. An existing
                // application that was being merged is left as it is.
                if (this.applicationId != 0 && this.applicationCreated)
                {
                    // Reached only for a failure after a new application was inserted.
                    LogSink.LogDebug(context.Log, "Deleting partially imported application...");

                    try
                    {
                        // Database data is purged first. Raft items are deleted only when the raft
                        // was created, so a failure before raft creation purges the database
                        // alone.
                        await db.Applications_PurgeApplicationDataAsync(this.applicationId);
                        if (raft != null)
                        {
                            // The items are materialized into a list first, so deleting does not
                            // happen while the raft is still being enumerated.
                            var items = await raft.GetRaftItemsAsync().ToListAsync();
                            foreach (var item in items)
                            {
                                await raft.DeleteRaftItemAsync(
                                    item.ItemType,
                                    item.ItemName
                                );
                            }
                        }

                        LogSink.LogDebug(context.Log, "Partial application data deleted.");
                    }
                    catch (Exception ex)
                    {
                        // A cleanup failure is only logged, so the import-failed message below is
                        // still written.
                        LogSink.LogError(context.Log, "Unable to delete partially imported application: " + ex);
                    }
                }

                // The failure ends here. PerformImportAsync returns normally after logging it.
                LogSink.LogError(context.Log, "Import failed.");
            }
            finally
            {
                // Runs on both success and failure. It is null-safe because the raft may never
                // have been created.
                raft?.Dispose(); 
            }
        }

        // Runs after the context is disposed, on both the success and failure paths.
        ApplicationCache.Invalidate();
    }
    /// <summary>
    /// Links each exported issue to a release by looking up its release number in the database.
    /// Issues whose release cannot be found are skipped with a log message instead of failing the
    /// step.
    /// </summary>
    private async Task ImportIssues(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing issue tracker issues...";
        var releaseIds = new Dictionary<string, int>();
        int counter = 0;
        foreach (var issue in this.EnumerateJson<ExportedIssue>(zip, "issues.json"))
        {
            log.LogInformation($"Importing {issue.Id}...");
            // The pre-increment value is passed, so the first issue reports progress for 0
            // completed items.
            this.currentOperationPercent = Percent(counter++, this.counts.Issues);

            if (!releaseIds.TryGetValue(issue.Release, out int releaseId))
            {
                // Misses are cached as 0 too, so each distinct release number is queried at most
                // once.
                releaseId = db.Releases_GetReleaseSlim(this.applicationId, issue.Release)?.Release_Id ?? 0;
                releaseIds[issue.Release] = releaseId;
            }

            if (releaseId == 0)
            {
                log.LogInformation($"Release {issue.Release} not found.");
                continue;
            }

            await db.Issues_CreateIssueAsync(this.applicationId, releaseId, issue.Type, 
                issue.Title, issue.Description, issue.Closed, null, issue.CreatedBy, 
                issue.CreatedOn.UtcDateTime, issue.Id, issue.Status, 
                issue.LastSyncDate?.UtcDateTime, issue.Url, null);
        }
    }
    /// <summary>
    /// Writes each template into the raft under its exported name, with its text as the content.
    /// </summary>
    private async Task ImportTextTemplates(ScopedExecutionLog log, RaftRepository2 raft, ZipArchive zip)
    {
        this.currentOperation = "Importing text templates...";
        int counter = 0;
        foreach (var template in this.EnumerateJson<ExportedTextTemplate>(zip, "text-templates.json"))
        {
            log.LogInformation($"Importing {template.Name}...");
            this.currentOperationPercent = Percent(counter++, this.counts.TextTemplates);

            await raft.WriteRaftItemAsync(RaftItemType.TextTemplate, template.Name, template.Text);
        }
    }
    /// <summary>
    /// Each script's release is resolved through the releases map. A release number missing from
    /// that map throws, which fails the step. A malformed Guid string also throws.
    /// </summary>
    private async Task ImportChangeScripts(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing database change scripts...";
        int counter = 0;
        foreach (var script in this.EnumerateJson<ExportedDatabaseChangeScript>(zip, "database-change-scripts.json"))
        {
            log.LogInformation($"Importing {script.Name}...");
            this.currentOperationPercent = Percent(counter++, this.counts.ChangeScripts);
            await db.DatabaseChangeScripts_ImportChangeScriptAsync(
                script.Name,
                script.Script,
                script.Active,
                script.CreatedBy,
                script.CreatedOn.UtcDateTime,
                script.ModifiedBy,
                script.ModifiedOn.UtcDateTime,
                Guid.Parse(script.Guid),
                this.releases[script.Release]
            );
        }
    }
    /// <summary>
    /// Runs in three passes: executions, which build the id map, then log scopes, then log entries
    /// in batches. Both later passes translate exported execution ids through that map.
    /// </summary>
    private async Task ImportExecutions(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        currentOperation = "Importing execution history...";

        this.executions = [];

        int counter = 0;

        foreach (var exec in EnumerateJson<ExportedExecution>(zip, "executions.json"))
        {
            currentOperationPercent = Percent(counter++, counts.Executions);

            // The environment and promotion lookups both use indexers, so an execution whose
            // promotion was not imported throws.
            int executionId = (int)await db.Builds_ImportBuildExecutionAsync(
                exec.StartDate.UtcDateTime,
                exec.EndDate?.UtcDateTime,
                exec.ExecutionStatus,
                exec.ExecutionRunState,
                exec.CreatedBy,
                exec.CreatedOn.UtcDateTime,
                exec.CanceledBy,
                exec.CanceledOn?.UtcDateTime,
                environments[exec.Environment],
                promotions[exec.PromotionId],
                exec.Plan,
                exec.PipelineStageTargetIndex);

            // Add throws if two exported executions share an id.
            executions.Add(exec.Id, executionId);
        }

        this.currentOperation = "Importing execution log scopes...";
        counter = 0;

        foreach (var scope in EnumerateJson<ExportedLogScope>(zip, "log-scopes.json"))
        {
            this.currentOperationPercent = Percent(counter++, this.counts.LogScopes);

            // A null scope name is stored as empty bytes rather than failing the encoding.
            await db.Executions_ImportLogScopeAsync(
                this.executions[scope.ExecutionId],
                scope.Sequence,
                scope.ParentScope,
                PrivobexLib.UTF8Encoding.GetBytes(scope.Name ?? string.Empty),
                scope.StartDate.UtcDateTime,
                scope.EndDate?.UtcDateTime,
                scope.HighestLogLevel);
        }

        this.currentOperation = "Importing execution log entries...";
        counter = 0;

        // One enumerator is kept across all batches, so each batch resumes where the previous one
        // stopped.
        using (var logEnum = EnumerateJson<ExportedLogEntry>(zip, "log-entries.json").GetEnumerator())
        {
            int currentBatchCount = 0;
            bool doneWithLogs = false;

            // Lazily yields up to 1000 entries from the shared enumerator. currentBatchCount and
            // doneWithLogs are updated only as the consumer enumerates the batch, so they are read
            // after the import call returns.
            IEnumerable<ImportedScopedExecutionLogEntry> GetNextBatch()
            {
                while (currentBatchCount < 1000)
                {
                    if (logEnum.MoveNext())
                    {
                        var entry = logEnum.Current;

                        currentBatchCount++;

                        yield return new ImportedScopedExecutionLogEntry
                        {
                            Execution_Id = this.executions[entry.ExecutionId],
                            LogEntry_Sequence = entry.Sequence,
                            Scope_Sequence = entry.Scope,
                            LogEntry_Level = entry.Level,
                            LogEntry_Text = PrivobexLib.UTF8Encoding.GetBytes(entry.Text),
                            LogEntry_Date = entry.Date.GetValueOrDefault().UtcDateTime
                        };
                    }
                    else
                    {
                        doneWithLogs = true;
                        yield break;
                    }
                }
            }

            // Pulls the first element eagerly to find out whether the batch is empty. It returns
            // null for an empty batch so no import call is made. Otherwise it hands the
            // already-advanced enumerator to ContinueBatch.
            static IEnumerable<ImportedScopedExecutionLogEntry> SkipNullBatch(IEnumerable<ImportedScopedExecutionLogEntry> inner)
            {
                var wrapped = inner.GetEnumerator();
                if (!wrapped.MoveNext())
                {
                    wrapped.Dispose();
                    return null;
                }

                return ContinueBatch(wrapped);
            }

            // Yields the element that SkipNullBatch already fetched, then the rest. The finally
            // block disposes the wrapped enumerator even if the consumer stops early.
            static IEnumerable<ImportedScopedExecutionLogEntry> ContinueBatch(IEnumerator<ImportedScopedExecutionLogEntry> wrapped)
            {
                try
                {
                    yield return wrapped.Current;
                    while (wrapped.MoveNext())
                        yield return wrapped.Current;
                }
                finally
                {
                    wrapped.Dispose();
                }
            }

            // For example, 2500 entries give batches of 1000, 1000 and 500, and the third batch
            // hits the end and sets the flag. With exactly 2000 entries, the third call finds
            // nothing, sets the flag, and SkipNullBatch returns null, so no empty batch is sent.
            while (!doneWithLogs)
            {
                // Reset before each batch because GetNextBatch's loop condition tests it.
                currentBatchCount = 0;
                var batch = SkipNullBatch(GetNextBatch());
                if (batch != null)
                    await db.Executions_ImportLogEntriesAsync(batch);

                // Adds the number actually consumed, so progress advances by whole batches.
                counter += currentBatchCount;
                this.currentOperationPercent = Percent(counter, this.counts.LogEntries);
            }
        }
    }
    /// <summary>
    /// Each promotion finds its build through the release/build pair. A pair with no imported build
    /// throws, and a duplicate exported promotion id throws on Add.
    /// </summary>
    private async Task ImportPromotions(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        currentOperation = "Importing promotion history...";

        this.promotions = [];

        int counter = 0;
        foreach (var promo in EnumerateJson<ExportedPromotion>(zip, "promotions.json"))
        {
            currentOperationPercent = Percent(counter++, counts.Promotions);

            int promotionId = (int)await db.Promotions_ImportPromotionAsync(
                this.builds[new ReleaseBuild(promo.ReleaseNumber, promo.BuildNumber)],
                promo.PromotedOn.UtcDateTime,
                promo.PromotedBy,
                promo.Comments,
                promo.PromotionStatus,
                promo.StatusOverriddenBy,
                promo.StatusOverriddenReason,
                promo.StatusOverriddenOn?.UtcDateTime,
                promo.Forced,
                promo.PipelineStage);

            promotions.Add(promo.Id, promotionId);
        }
    }
    /// <summary>
    /// Each build is inserted first. Optional configuration, Git and CI details are then set on the
    /// new id, and its variables are written last.
    /// </summary>
    private async Task ImportBuilds(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing builds...";

        this.builds = [];

        int counter = 0;

        foreach (var build in EnumerateJson<ExportedBuild>(zip, "builds.json"))
        {
            this.currentOperationPercent = Percent(counter++, this.counts.Builds);

            // A build without a release is passed a null release id. Otherwise the release number
            // must be present in the releases map or the lookup throws.
            int buildId = (int)await db.Builds_ImportBuildAsync(
                build.Release == null ? null : this.releases[build.Release],
                this.applicationId,
                build.BuildNumber,
                build.BuildStatus,
                build.RejectionNote,
                build.CreatedBy,
                build.CreatedOn?.UtcDateTime,
                build.ModifiedBy,
                build.ModifiedOn?.UtcDateTime,
                build.RejectedBy,
                build.RejectedOn?.UtcDateTime,
                build.BuildSequence,
                build.FurthestStage);

            if (build.Config != null)
            {
                await db.Builds_SetBuildConfigAsync(buildId, Persistence.SerializeToPersistedObjectXml(build.Config));
            }
            if (!string.IsNullOrEmpty(build.GitCommit))
            {
                // The commit string is converted to its byte form through GitObjectId before it is
                // stored.
                await db.Builds_SetGitInfoAsync(buildId, build.GitRepo, build.GitBranch, new GitObjectId(build.GitCommit).ToArray());
            }
            if (!string.IsNullOrEmpty(build.CIBuildId))
            {
                await db.Builds_SetCIInfoAsync(buildId, build.CIProject, build.CIBuildId);
            }

            // A null release number is a valid key part, because the comparer and hash code both
            // handle null. A repeated release/build pair throws.
            this.builds.Add(new ReleaseBuild(build.Release, build.BuildNumber), buildId);

            foreach (var item in build.Variables)
            {
                await db.Variables_CreateOrUpdateBuildVariableAsync(
                    buildId,
                    item.Name,
                    item.Type,
                    PrivobexLib.UTF8Encoding.GetBytes(item.Value),
                    item.Sensitive,
                    item.Evaluate);
            }
        }
    }
    /// <summary>
    /// Creates each release and its release-scoped variables, then records the new id for the later
    /// history steps.
    /// </summary>
    private async Task ImportReleases(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        currentOperation = "Importing releases...";
        
        // Case-insensitive, so later lookups match release numbers that differ only in case. Two
        // exported releases differing only in case make Add throw.
        releases = new SortedList<string, int>(StringComparer.OrdinalIgnoreCase);

        int counter = 0;

        foreach (var release in EnumerateJson<ExportedRelease>(zip, "releases.json"))
        {
            currentOperationPercent = Percent(counter++, counts.Releases);

            int releaseId = (int)await db.Releases_ImportReleaseAsync(
                applicationId,
                release.ReleaseNumber,
                release.ReleaseStatus,
                release.ReleaseName,
                release.CreatedBy,
                release.CreatedOn?.UtcDateTime,
                release.ModifiedBy,
                release.ModifiedOn?.UtcDateTime,
                release.CanceledBy,
                release.CanceledOn?.UtcDateTime,
                release.CanceledReason,
                release.ReleaseSequence,
                release.Pipeline,
                release.FurthestBuild);

            releases.Add(release.ReleaseNumber, releaseId);

            foreach (var item in release.Variables)
            {
                await db.Variables_CreateOrUpdateReleaseVariableAsync(
                    releaseId,
                    item.Name,
                    item.Type,
                    PrivobexLib.UTF8Encoding.GetBytes(item.Value),
                    item.Sensitive,
                    item.Evaluate);
            }
        }
    }
    /// <summary>
    /// Role names are matched case-insensitively against the roles that already exist. Privileges
    /// naming an unknown role are skipped with a warning rather than failing the import.
    /// </summary>
    private async Task ImportPrivileges(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing privileges...";
        log.LogDebug("Getting list of security tasks in the system...");
        var roles = db.Security_GetRoles(null).ToDictionary(r => r.Role_Name, r => r.Role_Id, StringComparer.OrdinalIgnoreCase);

        int counter = 0;

        foreach (var priv in EnumerateJson<ExportedPrivilege>(zip, "privileges.json"))
        {
            currentOperationPercent = Percent(counter++, counts.Privileges);

            if (!roles.TryGetValue(priv.Role, out int roleId))
            {
                log.LogWarning($"Task \"{priv.Role}\" not found. Skipping privilege...");
                continue;
            }

            log.LogInformation($"Importing privilege {priv.Principal} {priv.PrivilegeType} {priv.Role}...");

            await db.Security_AddPrivilegeAsync(
                null,
                priv.Principal,
                priv.PrincipalType,
                roleId,
                null,
                this.applicationId,
                this.environments[priv.Environment],
                priv.PrivilegeType
            );
        }
    }
    /// <summary>
    /// Creates each configuration file, then its template instances and its ordinary instances,
    /// each with its full version history.
    /// </summary>
    private async Task ImportConfigFiles(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing configuration files...";

        int counter = 0;

        foreach (var config in this.EnumerateJson<ExportedConfigFile>(zip, "config-files.json"))
        {
            this.currentOperationPercent = Percent(counter++, this.counts.ConfigFiles);

            // A missing creator or modifier becomes SYSTEM. A default date becomes the current UTC
            // time.
            int configFileId = (int)await db.ConfigurationFiles_ImportConfigurationFileAsync(
                this.applicationId,
                config.FilePath,
                config.Name,
                config.Description,
                config.Active,
                config.CreatedBy ?? "SYSTEM",
                config.CreatedOn != default ? config.CreatedOn.UtcDateTime : DateTime.UtcNow,
                config.ModifiedBy ?? "SYSTEM",
                config.ModifiedOn != default ? config.ModifiedOn.UtcDateTime : DateTime.UtcNow,
                null,
                null
            );

            foreach (var instance in config.Templates)
            {
                // true marks this instance as a template. Ordinary instances below pass false and
                // also carry an editor type.
                await db.ConfigurationFiles_ImportConfigurationFileInstanceAsync(
                    configFileId,
                    instance.Name,
                    instance.Active,
                    this.environments[instance.Environment],
                    true,
                    instance.TemplateInstance,
                    instance.TransformType,
                    null
                );

                foreach (var v in instance.Versions)
                {
                    // A version marked null, or one with no text, is still recorded by number, but
                    // every content field is written as null.
                    bool isNull = v.Null || v.Text == null;

                    await db.ConfigurationFiles_ImportConfigurationFileVersionAsync(
                        configFileId,
                        instance.Name,
                        v.Version,
                        isNull ? null : v.Notes,
                        isNull ? null : (v.FileDate?.UtcDateTime ?? DateTime.UtcNow),
                        isNull ? null : PrivobexLib.UTF8Encoding.GetBytes(v.Text),
                        isNull ? null : (v.CreatedBy ?? "SYSTEM"),
                        isNull ? null : (v.CreatedOn?.UtcDateTime ?? DateTime.UtcNow)
                    );
                }
            }

            foreach (var instance in config.Instances)
            {
                await db.ConfigurationFiles_ImportConfigurationFileInstanceAsync(
                    configFileId,
                    instance.Name,
                    instance.Active,
                    this.environments[instance.Environment],
                    false,
                    instance.TemplateInstance,
                    instance.TransformType,
                    instance.EditorType
                );

                foreach (var v in instance.Versions)
                {
                    bool isNull = v.Null || v.Text == null;

                    await db.ConfigurationFiles_ImportConfigurationFileVersionAsync(
                        configFileId,
                        instance.Name,
                        v.Version,
                        isNull ? null : v.Notes,
                        isNull ? null : (v.FileDate?.UtcDateTime ?? DateTime.UtcNow),
                        isNull ? null : (v.Text != null ? PrivobexLib.UTF8Encoding.GetBytes(v.Text) : null),
                        isNull ? null : (v.CreatedBy ?? "SYSTEM"),
                        isNull ? null : (v.CreatedOn?.UtcDateTime ?? DateTime.UtcNow)
                    );
                }
            }
        }
    }
    /// <summary>
    /// Creates or updates each secure resource by name within the application. The type code is
    /// derived from the resource's deserialized configuration.
    /// </summary>
    private async Task ImportSecureResources(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing secure resources...";
        
        int counter = 0;

        foreach (var resource in this.EnumerateJson<ExportedSecureResource>(zip, "secure-resources.json"))
        {
            this.currentOperationPercent = Percent(counter++, this.counts.SecureResources);

            string typeCode;
            try
            {
                // The code is derived by deserializing the stored configuration and mapping its
                // runtime type. Any failure in that step falls back to the fixed code below.
                typeCode = Data.Domains.SecureResourceTypeCode.FromType(resource.Config.DeserializeFromPersistedObjectXml().GetType());
            }
            catch
            {
                typeCode = "G";
            }

            await db.SecureResources_CreateOrUpdateSecureResourceAsync(
                resource.Name,
                resource.Description,
                this.applicationId,
                typeCode,
                resource.Config,
                resource.CredentialName
            );
        }
    }
    /// <summary>
    /// Creates or updates each credential by name, scoped to the application and to the environment
    /// resolved from its exported name.
    /// </summary>
    private async Task ImportCredentials(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing credentials...";

        int counter = 0;

        foreach (var credential in this.EnumerateJson<ExportedCredentials>(zip, "credentials.json"))
        {
            this.currentOperationPercent = Percent(counter++, this.counts.Credentials);

            await db.Credentials_CreateOrUpdateCredentialAsync(
                    credential.Name,
                    this.environments[credential.Environment],
                    this.applicationId,
                    credential.Type,
                    credential.Config,
                    credential.AllowFunctionAccess
                );
        }
    }
    /// <summary>
    /// Each artifact's build must exist in the builds map. Its execution is optional.
    /// </summary>
    private async Task ImportArtifacts(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing artifact metadata...";

        int counter = 0;

        foreach (var artifact in this.EnumerateJson<ExportedArtifact>(zip, "artifacts.json"))
        {
            this.currentOperationPercent = Percent(counter++, this.counts.Artifacts);

            await db.Artifacts_ImportArtifactAsync(
                Build_Id: this.builds[new ReleaseBuild(artifact.ReleaseNumber, artifact.BuildNumber)],
                Artifact_Name: artifact.Name,
                Created_Date: artifact.CreatedOn.UtcDateTime,
                Artifact_Path: artifact.Path,
                Execution_Id: this.executions.TryGetValue(artifact.ExecutionId.GetValueOrDefault(), out int v) ? v : null
            );
        }
    }
    /// <summary>
    /// Resolves the target name and applies the overwrite behavior. It then either creates the
    /// application or edits the existing one, and finally writes the application-level variables.
    /// </summary>
    private async Task ImportApplication(ScopedExecutionLog log, Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing application...";

        // The package metadata comes from the archive root, while the application export comes
        // from app.json.
        var app = ReadRootJson<MinimalUpackData>(zip, "upack.json");
        var exportedApp = ReadJson<ExportedApplication>(zip, "app.json");
        string appName = AH.CoalesceString(this.ApplicationName, app.Name);

        int? existingAppId = db.Applications_GetApplication(null, appName)?.Application_Id;
        if (existingAppId != null)
        {
            if (this.OverwriteBehavior is OverwriteBehavior.DoNotOverwrite)
            {
                throw new ExecutionFailureException($"Cannot restore application {appName}: there is already an application with that name and overwrite behavior is set to do not overwrite.");
            }
            else if (this.OverwriteBehavior is OverwriteBehavior.RenameRestored)
            {
                // Tries increasing numeric suffixes until a free name is found. For example, if
                // Web and Web1 both exist, the application is restored as Web2.
                for (int i = 1; i < int.MaxValue; i++)
                {
                    if (db.Applications_GetApplication(null, appName + i) == null)
                    {
                        appName = appName + i;
                        existingAppId = null;
                        break;
                    }
                }

                // The warning names the originally requested name, not the renamed one.
                log.LogWarning($"Application {AH.CoalesceString(this.ApplicationName, app.Name)} already exists; restoring to {appName}.");
            }
            else
            {
                // Any other behavior merges into the existing application, which is then edited
                // rather than created.
                log.LogWarning($"Application {appName} already exists; configuration will be merged.");
            }
        }

        int? appGroupId = null;
        // The group is matched by name, ignoring case. An unknown group leaves the application
        // ungrouped without an error.
        if (!string.IsNullOrEmpty(exportedApp.ApplicationGroup))
        {
            var group = (await db.ApplicationGroups_GetApplicationGroupsAsync()).FirstOrDefault(g => string.Equals(g.ApplicationGroup_Name, exportedApp.ApplicationGroup, StringComparison.OrdinalIgnoreCase));
            if (group != null)
                appGroupId = group.ApplicationGroup_Id;
        }

        if (!this.Clone)
        {
            exportedApp.AdvancedConfiguration.ImportedPackageName = app.Name;
            exportedApp.AdvancedConfiguration.ImportedPackageVersion = app.Version;
            exportedApp.AdvancedConfiguration.ImportedPackageTags = app.Tags;
            exportedApp.AdvancedConfiguration.ImportedPackageIconUrl = app.Icon;	
        }

        if (!existingAppId.HasValue)
        {
            // A slug is generated only for new applications. A merged application keeps whatever
            // slug its imported configuration carries.
            exportedApp.AdvancedConfiguration.Slug = ApplicationConfiguration.GenerateSlug(appName);

            this.applicationId = (await db.Applications_CreateApplicationAsync(
                appName,
                exportedApp.ReleaseNumberScheme,
                exportedApp.BuildNumberScheme,
                appGroupId,
                this.CreatedByUser.Name,
                DateTime.UtcNow,
                this.CreatedByUser.Name,
                DateTime.UtcNow,
                exportedApp.Description,
                exportedApp.AdvancedConfiguration.SerializeToPersistedObjectXml()
            )).Value;
            this.applicationCreated = true;

            // The create call shown takes no raft name, so a requested raft is set through a
            // follow-up edit.
            if (!string.IsNullOrEmpty(this.RaftName))
            {
                await db.Applications_EditApplicationAsync(
                    this.applicationId,
                    appName,
                    exportedApp.Description,
                    appGroupId,
                    null,
                    null,
                    null,
                    Raft_Name: this.RaftName
                );
            }
        }
        else
        {
            // When merging, the number schemes and advanced configuration are replaced with the
            // imported values.
            await db.Applications_EditApplicationAsync(
                existingAppId,
                appName,
                exportedApp.Description,
                appGroupId,
                ReleaseNumber_Scheme_Name: exportedApp.ReleaseNumberScheme,
                BuildNumber_Scheme_Name: exportedApp.BuildNumberScheme,
                ApplicationConfiguration_Xml: exportedApp.AdvancedConfiguration.SerializeToPersistedObjectXml(),
                Raft_Name: null
            );

            this.applicationId = existingAppId.Value;
        }

        // Application-scoped variables are created or updated by name. Their values are stored as
        // UTF-8 bytes.
        foreach (var item in exportedApp.Variables)
        {
            await db.Variables_CreateOrUpdateVariableAsync(
                item.Name,
                item.Type,
                PrivobexLib.UTF8Encoding.GetBytes(item.Value),
                Application_Id: this.applicationId,
                Sensitive_Indicator: item.Sensitive,
                EvaluateVariables_Indicator: item.Evaluate
            );
        }
    }

    /// <summary>
    /// Key for the builds map. Comparison, equality and hashing all ignore case, matching the
    /// case-insensitive releases map. Null numbers are treated as empty strings for hashing.
    /// </summary>
    private readonly struct ReleaseBuild : IEquatable<ReleaseBuild>, IComparable<ReleaseBuild>, IComparable
    {
        public ReleaseBuild(string releaseNumber, string buildNumber)
        {
            this.ReleaseNumber = releaseNumber;
            this.BuildNumber = buildNumber;
        }

        public string ReleaseNumber { get; }
        public string BuildNumber { get; }

        /// <summary>
        /// Orders by release number first, then build number. For example, release 1.0 build 3
        /// sorts before release 1.1 build 1.
        /// </summary>
        public int CompareTo(ReleaseBuild other)
        {
            int comp = string.Compare(this.ReleaseNumber, other.ReleaseNumber, StringComparison.OrdinalIgnoreCase);
            if (comp == 0)
                return string.Compare(this.BuildNumber, other.BuildNumber, StringComparison.OrdinalIgnoreCase);

            return comp;
        }
        public bool Equals(ReleaseBuild other)
        {
            return string.Equals(this.ReleaseNumber, other.ReleaseNumber, StringComparison.OrdinalIgnoreCase)
                && string.Equals(this.BuildNumber, other.BuildNumber, StringComparison.OrdinalIgnoreCase);
        }
        public override bool Equals(object obj)
        {
            return obj is ReleaseBuild rb && this.Equals(rb);
        }
        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.ReleaseNumber ?? string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(this.BuildNumber ?? string.Empty);
        }

        /// <summary>
        /// The non-generic form accepts only ReleaseBuild values and throws for anything else.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (obj is ReleaseBuild rb)
                return this.CompareTo(rb);

            throw new ArgumentException();
        }
    }
}
