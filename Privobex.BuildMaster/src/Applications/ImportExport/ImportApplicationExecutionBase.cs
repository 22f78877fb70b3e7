/*
 * Base for a general execution that imports an exported application package, read as a zip
 * archive, into a target application. ExecuteAsync gets the package stream from the local FileName
 * when one is set, or otherwise downloads PackageName from the universal feed into a temporary
 * stream. It then opens the stream as a read-only ZipArchive and passes it to the subclass's
 * PerformImportAsync. The protected Import helpers each read one JSON array from under package/ in
 * the archive and write items to a raft or the database, setting currentOperation and
 * currentOperationPercent for GetProgress to report. The cancellation token is stored at the start
 * of ExecuteAsync and checked by EnumerateJson, so the helpers are meant to run inside that call.
 */
using System.IO.Compression;
using System.Runtime.CompilerServices;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Execution;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.ResourceMonitors;
using Privobex.Extensibility.UserDirectories;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.SecureResources;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.UPack;
using Privobex.UPack.Net;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Applications.ImportExport;

public abstract class ImportApplicationExecutionBase : GeneralExecution
{
    /// <summary>
    /// Volatile so that GetProgress reads the latest step text that the import helpers have set.
    /// </summary>
    protected volatile string currentOperation;
    /// <summary>
    /// A value of -1 marks an unknown amount; it is set by Percent when the count is zero or less,
    /// and directly by the release template and webhook imports.
    /// </summary>
    protected volatile int currentOperationPercent;
    /// <summary>
    /// Stored in ExecuteAsync; until then it holds the default token, which is never cancelled.
    /// </summary>
    private CancellationToken cancellationToken;
    /// <summary>
    /// Resolved at most once, on the first read of UniversalFeedUrl or ProGetCredentials, so
    /// PackageSourceId must be set before either is read.
    /// </summary>
    private readonly Lazy<UniversalPackageSource> packageSource;

    /// <summary>
    /// The application that monitors and webhooks are attached to, and in which resource names
    /// without the global:: prefix are looked up.
    /// </summary>
    protected abstract int TargetApplicationId { get; }
    /// <summary>
    /// Runs the actual import steps against the opened package; the archive is disposed as soon as
    /// this returns.
    /// </summary>
    protected abstract Task PerformImportAsync(ZipArchive zip, IGeneralExecutionContext context);

    [Persistent]
    public string FileName { get; set; }
    [Persistent]
    public string PackageName { get; set; }
    [Persistent]
    public string PackageVersion { get; set; }
    [Persistent]
    public int PackageSourceId { get; set; }

    [Persistent]
    public string CreatedByUserName { get; set; }
    [Persistent]
    public string CreatedByUserEmail { get; set; }
    public IUserDirectoryUser CreatedByUser
    {
        // Built anew on each read; the stored name fills both the name and the display name, with
        // SYSTEM and a placeholder address when values are null.
        get => new BasicUserInfo(this.CreatedByUserName ?? "SYSTEM", this.CreatedByUserName ?? "SYSTEM", this.CreatedByUserEmail ?? "none@example.com");
        set
        {
            // Prefers the display name, so after a round trip the getter reports that display name
            // as the plain name too.
            this.CreatedByUserName = value?.DisplayName ?? value?.Name;
            this.CreatedByUserEmail = value?.EmailAddress;
        }
    }

    public ImportApplicationExecutionBase()
    {
        // Yields null when no package source id is set (zero or negative) and also when the stored
        // resource is not a universal package source.
        this.packageSource = new Lazy<UniversalPackageSource>(() =>
        {
            if (this.PackageSourceId <= 0)
                return null;
            var resource = DB.SecureResources_GetSecureResource(this.PackageSourceId);
            return resource.Resource as UniversalPackageSource;
        });
    }

    /// <summary>
    /// All counts start at zero, and Percent reports -1 for any count still zero or less.
    /// </summary>
    protected ListCounts counts = new();

    /// <summary>
    /// With no package source configured, the built-in default feed URL is used.
    /// The older import page names the feed and its credentials itself; those win over the package source's.
    /// </summary>
    [Persistent]
    public string UniversalFeedUrl
    {
        // The ?? operator skips only null, so a URL explicitly set to an empty string is kept, and
        // GetFeedEndpoint then returns null.
        get => this.universalFeedUrl ?? this.packageSource.Value?.ApiEndpointUrl ?? "https://packages.example/upack/BuildMasterTemplates/";
        set => this.universalFeedUrl = value;
    }
    [Persistent]
    public string ProGetCredentials
    {
        // Unlike the URL there is no built-in default, so this is null when neither value is set,
        // and GetFeedEndpoint then builds the endpoint without a credential name.
        get => this.proGetCredentials ?? this.packageSource.Value?.CredentialName;
        set => this.proGetCredentials = value;
    }
    private string universalFeedUrl;
    private string proGetCredentials;

    /// <summary>
    /// Reports only the current step's text and percent; the list of child operations is always
    /// empty.
    /// </summary>
    public sealed override ActiveExecutionStatus GetProgress()
    {
        return new ActiveExecutionStatus(
            new OperationStatus(this.currentOperation, null, null, Enumerable.Empty<OperationStatus>(), new StatementProgress(AH.NullIf(this.currentOperationPercent, -1)), null),
            null
        );
    }

    public sealed override async Task ExecuteAsync(IGeneralExecutionContext context)
    {
        // Must be stored before any helper enumerates JSON, since EnumerateJson checks this field
        // and not the context.
        this.cancellationToken = context.CancellationToken;

        // A null stream means no feed endpoint could be built or the package was not found; the
        // execution then returns without importing and without throwing.
        var stream = await this.GetPackageStreamAsync(context);
        if (stream == null)
            return;

        // In read mode without leaveOpen, disposing the archive also closes the underlying file or
        // temporary stream.
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read);

        await this.PerformImportAsync(zip, context);
    }

    protected async Task ImportScriptAssets(ScopedExecutionLog log, RaftRepository2 raft, ZipArchive zip)
    {
        this.currentOperation = "Importing script assets...";

        int i = 0;
        foreach (var asset in this.EnumerateJson<ExportedScriptAsset>(zip, "scripts.json"))
        {
            log.LogInformation("Importing " + asset.Name + "...");
            // The count is read before the increment, so with four assets the progress runs 0, 25,
            // 50, 75; it reaches 100 only when more items arrive than were counted.
            this.currentOperationPercent = Percent(i++, this.counts.ScriptAssets);

            await raft.WriteRaftItemAsync(RaftItemType.Script, asset.Name, asset.Script);
        }
    }
    protected async Task ImportBuildFiles(ScopedExecutionLog log, RaftRepository2 raft, ZipArchive zip)
    {
        this.currentOperation = "Importing application build files...";

        int i = 0;
        foreach (var asset in this.EnumerateJson<ExportedBuildFile>(zip, "build-files.json"))
        {
            log.LogInformation("Importing " + asset.Name + "...");
            // Uses the same progress scheme as script assets, measured against the BuildFiles
            // count.
            this.currentOperationPercent = Percent(i++, this.counts.BuildFiles);

            await raft.WriteRaftItemAsync(RaftItemType.BuildFile, asset.Name, asset.Script);
        }
    }
    protected async Task ImportPlans(ScopedExecutionLog log, RaftRepository2 raft, ZipArchive zip)
    {
        this.currentOperation = "Importing deployment plans...";

        int i = 0;
        foreach (var plan in this.EnumerateJson<ExportedPlan>(zip, "plans.json"))
        {
            // Plans with no versions are skipped before the counter advances, so progress counts
            // only the plans that are imported.
            var lastVersion = plan.Versions?.LastOrDefault();
            if (lastVersion == null)
                continue;
            
            log.LogInformation("Importing " + plan.Name + "...");
            this.currentOperationPercent = Percent(i++, this.counts.Plans);

            // Type code T maps to DeploymentPlan; any other code, including null, maps to a
            // template.
            var type = plan.Type == "T" ? RaftItemType.DeploymentPlan : RaftItemType.DeploymentPlanTemplate;

            // A versioning raft receives every version, oldest ModifiedOn first, each with its own
            // timestamp and author, so the history is rebuilt. Other rafts receive only the last
            // version in the array, which need not be the newest by ModifiedOn.
            if (raft.SupportsVersioning)
            {
                foreach (var version in plan.Versions.OrderBy(v => v.ModifiedOn))
                {
                    // Here the text is encoded to UTF-8 bytes, whereas the non-versioned path
                    // passes the string as is.
                    await raft.WriteRaftItemAsync(type, plan.Name, PrivobexLib.UTF8Encoding.GetBytes(version.Text), this.GetModifiedOn(version.ModifiedOn), this.GetModifiedBy(version.ModifiedBy));
                }
            }
            else
            {
                await raft.WriteRaftItemAsync(type, plan.Name, lastVersion.Text);
            }
        }
    }
    protected async Task ImportPipelines(ScopedExecutionLog log, RaftRepository2 raft, ZipArchive zip)
    {
        this.currentOperation = "Importing pipelines...";

        int i = 0;
        foreach (var pipeline in this.EnumerateJson<ExportedPipeline>(zip, "pipelines.json"))
        {
            this.currentOperationPercent = Percent(i++, this.counts.Pipelines);

            log.LogInformation("Importing " + pipeline.Config.Name + "...");

            await raft.WriteRaftItemAsync(RaftItemType.Pipeline, pipeline.Config.Name, pipeline.Config.ToJson(), this.GetModifiedOn(pipeline.ModifiedOn), this.GetModifiedBy(pipeline.ModifiedBy));
        }

        // globalRaft is opened and disposed here; RestorePipelineGlobally writes to it, and its
        // writes are committed on their own, apart from the application raft.
        using var globalRaft = await Factory.CreateRaftAsync(RaftId.DefaultRaftId);
        // Names are compared ignoring case, so an exported global pipeline that differs only in
        // case from an existing one is not restored.
        var globalPipelines = PipelineCache.GetGlobalPipelines().Select(p => p.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Only names missing from the cache are written, and each name is added after writing, so
        // later duplicates in the same file are skipped.
        foreach (var pipeline in this.EnumerateJson<ExportedPipeline>(zip, "global/pipelines.json"))
        {
            if (!globalPipelines.Contains(pipeline.Config.Name))
            {
                await RestorePipelineGlobally(pipeline.Config.Name, pipeline.Config.ToJson(), this.GetModifiedOn(pipeline.ModifiedOn), this.GetModifiedBy(pipeline.ModifiedBy));
                globalPipelines.Add(pipeline.Config.Name);
            }
        }
        // Committed once after the loop, even when no global pipeline was written.
        await globalRaft.CommitAsync(this.CreatedByUser);

        // Captures globalRaft, so it can only be used inside this method, before that raft is
        // disposed.
        Task RestorePipelineGlobally(string name, string content, DateTimeOffset? modifiedOn, string modifiedBy)
        {
            return globalRaft.WriteRaftItemAsync(RaftItemType.Pipeline, name, content, this.GetModifiedOn(modifiedOn), this.GetModifiedBy(modifiedBy));
        }
    }
    protected async Task ImportResourceMonitors(ScopedExecutionLog log, DB.Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing resource monitors...";
        int i = 0;
        foreach (var monitor in this.EnumerateJson<ExportedResourceMonitor>(zip, "resource-monitors.json"))
        {
            // Measured against the RepositoryMonitors count, the only monitor count in ListCounts.
            this.currentOperationPercent = Percent(i++, this.counts.RepositoryMonitors);

            // A monitor with no resource name is created with a null resource id.
            int? resourceId = default;
            if (!string.IsNullOrEmpty(monitor.Resource))
            {
                // The config is deserialized only to learn the monitor's type; when that fails,
                // the monitor is skipped with a warning.
                if (!Persistence.TryDeserializeFromPersistedObjectXml(monitor.Config, out ResourceMonitor m))
                {
                    log.LogWarning("Could not load resource monitor with configuration: " + monitor.Config + ". This is likely due to a missing extension.");
                    continue;
                }

                // Maps the type name to a resource type code so that the lookup below matches only
                // a resource of that kind; any other monitor type uses G.
                var resourceType = m.GetType().Name switch
                {
                    "CIProjectMonitor" => "C",
                    "GitRepositoryMonitor" => "R",
                    _ => "G"
                };

                // With the prefix, the name is looked up without an application id: for example,
                // global::MyRepo searches for MyRepo. Without the prefix, the name is looked up
                // within the target application.
                if (monitor.Resource.StartsWith("global::"))
                {
                    resourceId = (await db.SecureResources_GetSecureResourceByNameAsync(monitor.Resource.Substring("global::".Length), ResourceType_Code: resourceType))?.SecureResource_Id;
                }
                else
                {
                    resourceId = (await db.SecureResources_GetSecureResourceByNameAsync(monitor.Resource, Application_Id: this.TargetApplicationId, ResourceType_Code: resourceType))?.SecureResource_Id;
                }

                // A named resource that cannot be found skips the monitor, rather than creating it
                // with no resource attached.
                if (!resourceId.HasValue)
                {
                    log.LogWarning("SecureResource \"" + monitor.Resource + "\" not found, cannot import resource monitor.");
                    continue;
                }
            }

            // Inactive defaults to false when the export omits it.
            await db.ResourceMonitors_CreateOrUpdateResourceMonitorAsync(
                monitor.Config,
                monitor.Trigger,
                Application_Id: this.TargetApplicationId,
                SecureResource_Id: resourceId,
                Inactive_Indicator: (YNIndicator)(monitor.Inactive ?? false)
            );
        }
    }
    /// <summary>The import of repository monitors under the name the template application uses.</summary>
    protected Task ImportRepositoryMonitors(ScopedExecutionLog log, DB.Context db, ZipArchive zip) => this.ImportResourceMonitors(log, db, zip);
    protected async Task ImportReleaseTemplates(ScopedExecutionLog log, RaftRepository2 raft, ZipArchive zip)
    {
        this.currentOperation = "Importing release templates...";
        // ListCounts has no count for release templates, so progress is shown as unknown.
        this.currentOperationPercent = -1;

        foreach (var template in this.EnumerateJson<ExportedReleaseTemplate>(zip, "release-templates.json"))
        {
            log.LogInformation("Importing " + template.Name + "...");
            await raft.WriteRaftItemAsync(RaftItemType.ReleaseTemplate, template.Name, template.Config);
        }
    }
    /// <summary>Webhooks are created in the target application, or rewritten when it has one of the same name.</summary>
    protected async Task ImportWebhooks(ScopedExecutionLog log, DB.Context db, ZipArchive zip)
    {
        this.currentOperation = "Importing webhooks...";
        this.currentOperationPercent = -1;

        foreach (var webhook in this.EnumerateJson<ExportedWebhook>(zip, "webhooks.json"))
        {
            log.LogInformation("Importing " + webhook.Name + "...");
            await db.Webhooks_CreateOrUpdateWebhookAsync(webhook.Name, this.TargetApplicationId, webhook.Config, webhook.Active, webhook.Plan, null, webhook.CreateVariables);
        }
    }
    /// <summary>
    /// Reads a JSON array entry lazily, one object at a time, so a large file is never loaded
    /// whole. It yields nothing when the entry is missing or does not start with an array, and it
    /// stops at the first element that is not an object, such as a null.
    /// </summary>
    protected IEnumerable<T> EnumerateJson<T>(ZipArchive zip, string entryName)
    {
        var entry = zip.GetEntry("package/" + entryName);
        if (entry == null)
            yield break;

        // The reader and its streams open on the first MoveNext and are disposed when enumeration
        // ends or when the caller stops early.
        using var reader = new JsonTextReader(new StreamReader(new BufferedStream(entry.Open(), 8192), PrivobexLib.UTF8Encoding));
        var serializer = new JsonSerializer();
        if (!reader.Read() || reader.TokenType != JsonToken.StartArray)
            yield break;

        while (reader.Read() && reader.TokenType == JsonToken.StartObject)
        {
            // Checked before each element, so cancellation takes effect between items and never in
            // the middle of one item's write.
            this.cancellationToken.ThrowIfCancellationRequested();
            // After Deserialize the reader sits on the object's EndObject, so the next Read moves
            // on to the following element.
            yield return serializer.Deserialize<T>(reader);
        }
    }
    protected static T ReadJson<T>(ZipArchive zip, string entryName) => ReadRootJson<T>(zip, "package/" + entryName);
    /// <summary>
    /// Reads a whole entry from the archive root as a single value; a missing entry gives
    /// default(T), which is null for reference types.
    /// </summary>
    protected static T ReadRootJson<T>(ZipArchive zip, string entryName)
    {
        var entry = zip.GetEntry(entryName);
        if (entry == null)
            return default;

        using var reader = new JsonTextReader(new StreamReader(new BufferedStream(entry.Open(), 8192), PrivobexLib.UTF8Encoding));
        return new JsonSerializer().Deserialize<T>(reader);
    }
    /// <summary>
    /// A missing timestamp becomes the default DateTimeOffset value; subclasses may override either
    /// method to supply other values.
    /// </summary>
    protected virtual DateTimeOffset GetModifiedOn(DateTimeOffset? modified) => modified ?? default;
    protected virtual string GetModifiedBy(string modified) => modified;
    /// <summary>
    /// For example, Percent(1, 3) truncates to 33, Percent(5, 4) gives 100, and any count of zero
    /// or less gives -1.
    /// </summary>
    protected static int Percent(int current, int count)
    {
        if (count <= 0)
            return -1;

        return current >= count ? 100 : (int)(((double)current / count) * 100);
    }

    /// <summary>
    /// A local FileName takes priority over all feed settings; otherwise PackageName is required,
    /// and a blank PackageVersion asks the feed for the latest version.
    /// </summary>
    private async Task<Stream> GetPackageStreamAsync(IGeneralExecutionContext context)
    {

        if (!string.IsNullOrWhiteSpace(this.FileName))
        {
            context.Log.LogInformation("Importing from " + this.FileName + "...");
            return File.OpenRead(this.FileName);
        }
        else if (string.IsNullOrWhiteSpace(this.PackageName))
        {
            throw new ExecutionFailureException("Configuration error: package name must be specified if feed url is specified.");
        }

        // Reading UniversalFeedUrl here may be the first read, which triggers the package source
        // lookup.
        context.Log.LogInformation($"Importing {this.PackageName} {this.PackageVersion ?? "(latest)"} from {this.UniversalFeedUrl}...");

        var feed = this.GetFeedEndpoint(context.Log);
        if (feed == null)
            return null;

        var client = new UniversalFeedClient(feed);
        // The download stream is disposed when this method returns, so its contents are copied
        // into a temporary stream that outlives it.
        using var downloadStream = await client.GetPackageStreamAsync(UniversalPackageId.Parse(this.PackageName), !string.IsNullOrWhiteSpace(this.PackageVersion) ? UniversalPackageVersion.Parse(this.PackageVersion) : null, context.CancellationToken);
        if (downloadStream == null)
        {
            context.Log.LogError("Package not found in feed.");
            return null;
        }

        var tempStream = TemporaryStream.Create(100 * 1024 * 1024L);
        try
        {
            await downloadStream.CopyToAsync(tempStream, 81920, context.CancellationToken);
            context.Log.LogInformation("Package downloaded.");
            // Rewound so that the ZipArchive reads from the start of the package.
            tempStream.Position = 0;

            return tempStream;
        }
        catch
        {
            // On failure or cancellation the temporary stream is disposed here, because the caller
            // never receives it.
            tempStream.Dispose();
            throw;
        }
    }
    /// <summary>
    /// Returns null for a blank URL, which can only happen when UniversalFeedUrl was explicitly set
    /// to blank text.
    /// </summary>
    private UniversalFeedEndpoint GetFeedEndpoint(ScopedExecutionLog log)
    {
        if (string.IsNullOrWhiteSpace(this.UniversalFeedUrl))
        {
            return null;
        }
        else
        {
            if (string.IsNullOrWhiteSpace(this.ProGetCredentials))
            {
                return new UniversalFeedEndpoint(new Uri(this.UniversalFeedUrl), true);
            }
            else
            {
                var cred = SecureCredentials.TryCreate(this.ProGetCredentials, new CredentialResolutionContext(null, null));
                // A null result is logged here and then logged again below, since null matches
                // neither credential type.
                if (cred == null)
                {
                    log.LogError("Could not resolve \"" + this.ProGetCredentials + "\" credentials.");
                }

                if (cred is TokenCredentials tc)
                {
                    // The token is passed with the fixed user name api in place of a password.
                    return new UniversalFeedEndpoint(new Uri(this.UniversalFeedUrl), "api", tc.Token);
                }
                else if (cred is UsernamePasswordCredentials up)
                {
                    return new UniversalFeedEndpoint(new Uri(this.UniversalFeedUrl), up.UserName, up.Password);
                }
                else
                {
                    // Any other credential type leaves no endpoint, so ExecuteAsync returns
                    // without importing.
                    log.LogError("Could not resolve \"" + this.ProGetCredentials + "\" credentials.");
                    return null;
                }
            }
        }
    }
}
