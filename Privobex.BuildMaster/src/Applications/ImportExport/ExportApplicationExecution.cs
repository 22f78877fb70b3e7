using System.IO;
using System.IO.Compression;
using System.Threading;
using Newtonsoft.Json;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// Exports applications as universal packages that <see cref="ImportApplicationExecution"/>
/// reads back: upack.json at the root, and package/app.json (the application, its settings and
/// its variables), package/pipelines.json (its own pipelines), plans.json (its plans and modules),
/// text-templates.json, scripts.json, build-files.json, secure-resources.json, credentials.json,
/// config-files.json (with instances and versions), privileges.json, resource-monitors.json,
/// releases.json, issues.json, database-change-scripts.json, with <see cref="IncludeHistory"/>
/// builds.json, promotions.json, executions.json, log-scopes.json, log-entries.json and
/// artifacts.json, and package/counts.json beside them.
/// Packages go to a folder, or to the package source named by its secure resource id.
/// </summary>
public sealed class ExportApplicationExecution : GeneralExecution
{
    [Persistent]
    public int[] ApplicationIds { get; set; } = [];
    /// <summary>The folder each package is written in, as {name}-{version}.upack.</summary>
    [Persistent]
    public string OutputDirectory { get; set; }
    /// <summary>The package's name; the application's name when null.</summary>
    [Persistent]
    public string PackageName { get; set; }
    [Persistent]
    public string PackageVersion { get; set; }
    [Persistent]
    public int PackageSourceId { get; set; }
    [Persistent]
    public bool IncludeHistory { get; set; }
    /// <summary>Tags the package "template" rather than "sample" (the export page adds the tag).</summary>
    [Persistent]
    public bool ExportAsTemplate { get; set; }
    /// <summary>The package's title; the application's name when null.</summary>
    [Persistent]
    public string PackageTitle { get; set; }
    [Persistent]
    public string[] PackageTags { get; set; }
    /// <summary>The package's description; the application's when null.</summary>
    [Persistent]
    public string TemplateDescription { get; set; }
    /// <summary>An icon image written into the package as icon.{IconExtension}.</summary>
    [Persistent]
    public byte[] Icon { get; set; }
    [Persistent]
    public string IconExtension { get; set; }
    /// <summary>The product version whose application templates the package is compatible with.</summary>
    [Persistent]
    public Version TemplateVersion { get; set; }

    public override async Task ExecuteAsync(IGeneralExecutionContext context)
    {
        if (string.IsNullOrEmpty(this.OutputDirectory) && this.PackageSourceId == 0)
        {
            context.Log.LogError("No output directory or package source is set.");
            return;
        }

        var feed = string.IsNullOrEmpty(this.OutputDirectory) ? new DecrepitProGetClient(DB.SecureResources_GetSecureResource(this.PackageSourceId)).UpackFeed : null;
        if (feed == null)
            Directory.CreateDirectory(this.OutputDirectory);
        foreach (var applicationId in this.ApplicationIds ?? [])
        {
            var application = DB.Applications_GetApplication(applicationId);
            if (application == null)
            {
                context.Log.LogError($"Could not find application ID={applicationId}.");
                continue;
            }

            var path = feed?.Endpoint.Uri.ToString() ?? Path.Combine(this.OutputDirectory, $"{this.PackageName ?? application.Application_Name}-{this.PackageVersion}.upack");
            context.Log.LogInformation($"Exporting {application.Application_Name} to {path}...");
            using var stream = await this.ExportApplicationAsync(applicationId, context.Log, context.CancellationToken);
            if (feed != null)
            {
                await feed.UploadPackageAsync(stream, context.CancellationToken);
                continue;
            }
            using var file = File.Create(path);
            await stream.CopyToAsync(file, 81920, context.CancellationToken);
        }
    }

    /// <summary>The package of one application, as a stream positioned at its start.</summary>
    public async Task<Stream> ExportApplicationAsync(int applicationId, ILogSink log, CancellationToken cancellationToken)
    {
        var application = DB.Applications_GetApplication(applicationId) ?? throw new ArgumentException($"There is no application with ID={applicationId}.", nameof(applicationId));
        var variables = await DB.Variables_GetVariablesForScopeAsync(Application_Id: applicationId);
        var pipelines = PipelineCache.GetApplicationPipelines(applicationId, includeInvalid: false, includeInactive: true).Select(p => new ExportedPipeline(p)).ToArray();
        var items = RaftItems.GetItems(applicationId, RaftItemType.Plan, RaftItemType.Module, RaftItemType.TextTemplate, RaftItemType.Script, RaftItemType.BuildFile).Select(i => i.Item).ToList();
        var plans = items.Where(i => i.ItemType is RaftItemType.Plan or RaftItemType.Module).Select(i => new ExportedPlan(i)).ToArray();
        var textTemplates = items.Where(i => i.ItemType == RaftItemType.TextTemplate).Select(i => new ExportedTextTemplate(i)).ToArray();
        var scripts = items.Where(i => i.ItemType == RaftItemType.Script).Select(i => new ExportedScriptAsset(i)).ToArray();
        var buildFiles = items.Where(i => i.ItemType == RaftItemType.BuildFile).Select(i => new ExportedBuildFile { Name = i.ItemName, Script = i.ReadAllText() }).ToArray();
        var releaseTemplates = RaftItems.GetItems(applicationId, RaftItemType.ReleaseTemplate).Select(ReleaseTemplate.LoadFromRaftItem).Where(t => t.Valid).Select(t => new ExportedReleaseTemplate(t)).ToArray();
        var secureResources = DB.SecureResources_GetSecureResources(applicationId).Where(r => r.Application_Id == applicationId).Select(r => new ExportedSecureResource(r)).ToArray();
        var environments = DB.Environments_GetEnvironments().ToDictionary(e => e.Environment_Id, e => e.Environment_Name);
        var credentials = DB.Credentials_GetCredentials().Where(c => c.Application_Id == applicationId).Select(c => new ExportedCredentials { Name = c.Credential_Name, Environment = c.Environment_Name, Type = c.LegacyResourceCredentialType_Name, Config = c.Configuration_Xml, AllowFunctionAccess = c.AllowFunctionAccess_Indicator }).ToArray();
        var configs = DB.ConfigurationFiles_GetConfigurationFiles(applicationId, YNIndicator.Yes, YNIndicator.Yes);
        var configFiles = configs.ConfigurationFiles_Extended.Select(f =>
        {
            var versions = DB.ConfigurationFiles_GetConfigurationFileVersions(f.ConfigurationFile_Id);
            var instances = configs.ConfigurationFileInstances_Extended.Where(i => i.ConfigurationFile_Id == f.ConfigurationFile_Id).Select(i => (i.Template_Indicator, Instance: new ExportedConfigFileInstance
            {
                Name = i.Instance_Name, Active = i.Active_Indicator, Environment = environments.TryGetValue(i.Environment_Id, out var e) ? e : null,
                TemplateInstance = i.Template_Instance_Name, TransformType = i.TransformType_Code, EditorType = i.EditorType_Code,
                Versions = versions.Where(v => v.Instance_Name == i.Instance_Name).OrderBy(v => v.Version_Number).Select(v => new ExportedConfigFileVersion { Version = v.Version_Number ?? 0, Text = PrivobexLib.UTF8Encoding.GetString(v.File_Bytes), Notes = v.VersionNotes_Text, CreatedBy = v.CreatedBy_User_Name, CreatedOn = v.CreatedOn_Date.GetDateTimeOffset() }).ToArray()
            })).ToList();
            return new ExportedConfigFile { Name = f.ConfigurationFile_Name, FilePath = f.FilePath_Text, Description = f.Description_Text, Active = f.Active_Indicator, Templates = instances.Where(i => i.Template_Indicator).Select(i => i.Instance).ToArray(), Instances = instances.Where(i => !i.Template_Indicator).Select(i => i.Instance).ToArray() };
        }).ToArray();
        var privileges = DB.Security_GetPrivileges().Where(p => p.Application_Id == applicationId).Select(p => new ExportedPrivilege(p)).ToArray();
        var monitors = DB.ResourceMonitors_GetResourceMonitors(applicationId).ResourceMonitors_Extended.Select(m => new ExportedResourceMonitor(m)).ToArray();
        var releases = DB.Releases_GetReleasesSlim(applicationId).Select(r => new ExportedRelease(r, DB.Variables_GetReleaseVariables(r.Release_Id), DB.Releases_GetReleaseNotes(r.Release_Id))).ToArray();
        var issues = DB.Issues_GetIssues(applicationId).Where(i => i.Release_Number != null).Select(i => new ExportedIssue { Id = i.IssueTracker_IssueId_Text, Release = i.Release_Number, Type = i.Type_Text, Title = i.Title_Text, Description = i.Description_Text, Closed = i.Closed_Indicator, Status = i.IssueTracker_IssueStatus_Text, Url = i.IssueTracker_IssueUrl_Text, CreatedBy = i.CreatedBy_User_Name, CreatedOn = i.CreatedOn_Date?.GetDateTimeOffset() ?? default }).ToArray();
        var changeScripts = DB.DatabaseChangeScripts_GetChangeScripts(applicationId, null, YNIndicator.Yes).Select(s => new ExportedDatabaseChangeScript { Name = s.Script_Name, Release = s.Release_Number, Guid = s.Script_Guid.ToString(), Script = s.Script_Text, Active = s.Active_Indicator, CreatedBy = s.ModifiedBy_User_Name, CreatedOn = s.ModifiedOn_Date.GetDateTimeOffset(), ModifiedBy = s.ModifiedBy_User_Name, ModifiedOn = s.ModifiedOn_Date.GetDateTimeOffset() }).ToArray();
        ExportedBuild[] builds = [];
        ExportedPromotion[] promotions = [];
        ExportedExecution[] executions = [];
        ExportedLogScope[] logScopes = [];
        ExportedLogEntry[] logEntries = [];
        ExportedArtifact[] artifacts = [];
        if (this.IncludeHistory)
        {
            // Builds oldest first, as the import creates them, so the restored builds list keeps the original's order.
            builds = DB.Builds_GetBuilds(applicationId).OrderBy(b => b.Build_Id).Select(b => new ExportedBuild { Release = b.Release_Number, BuildNumber = b.Build_Number, BuildSequence = b.Build_Sequence ?? 0, BuildStatus = b.BuildStatus_Name, FurthestStage = b.Furthest_PipelineStage_Name, RejectionNote = b.Rejection_Notes, RejectedBy = b.RejectedBy_User_Name, RejectedOn = b.Rejected_Date?.GetDateTimeOffset(), CreatedBy = b.CreatedBy_User_Name, CreatedOn = b.CreatedOn_Date?.GetDateTimeOffset(), Variables = DB.Variables_GetBuildVariables(b.Build_Id).Select(v => new ExportedVariable(v)).ToArray() }).ToArray();
            promotions = DB.Builds_ExportPromotions(applicationId).Select(p => new ExportedPromotion(p)).ToArray();
            // Only executions of a promotion are imported (as the executions of that promotion), oldest first: a stage
            // deployment before its targets, which the import puts under it.
            executions = DB.Builds_GetBuildExecutions(applicationId, null, null, null).Where(x => x.Promotion_Id != null).OrderBy(x => x.Execution_Id).Select(x => DB.Executions_GetExecution(x.Execution_Id)).Select(x => new ExportedExecution { Id = x.Execution_Id, PromotionId = x.Promotion_Id.Value, Environment = x.Environment_Name, Plan = x.Plan_Name, PipelineStageTargetIndex = x.PipelineStageTarget_Index, ExecutionStatus = x.ExecutionStatus_Code, ExecutionRunState = x.ExecutionRunState_Code, StartDate = x.Start_Date.GetDateTimeOffset(), EndDate = x.End_Date?.GetDateTimeOffset(), CreatedBy = x.CreatedBy_User_Name, CreatedOn = x.CreatedOn_Date?.GetDateTimeOffset() ?? default, CanceledBy = x.CanceledBy_User_Name, CanceledOn = x.CanceledOn_Date?.GetDateTimeOffset() }).ToArray();
            logScopes = executions.SelectMany(x => DB.Executions_GetExecutionLogScopes(x.Id).Select(s => new ExportedLogScope { ExecutionId = x.Id, Sequence = s.Scope_Sequence, ParentScope = s.Parent_Scope_Sequence, Name = PrivobexLib.UTF8Encoding.GetString(s.Scope_Name ?? []), StartDate = s.Start_Date.GetDateTimeOffset(), EndDate = s.End_Date?.GetDateTimeOffset(), HighestLogLevel = s.HighestLogEntry_Level })).ToArray();
            logEntries = executions.SelectMany(x => DB.Executions_GetLogEntries(x.Id, null, null, YNIndicator.Yes).Select(e => new ExportedLogEntry { ExecutionId = x.Id, Scope = e.Scope_Sequence, Sequence = e.LogEntry_Sequence, Level = e.LogEntry_Level, Text = PrivobexLib.UTF8Encoding.GetString(e.LogEntry_Text), Date = e.LogEntry_Date.GetDateTimeOffset() })).ToArray();
            artifacts = DB.Artifacts_GetArtifacts(applicationId).Select(a => new ExportedArtifact { ReleaseNumber = a.Release_Number, BuildNumber = a.Build_Number, Name = a.Artifact_Name, Path = a.Artifact_Path, CreatedOn = a.Created_Date?.GetDateTimeOffset() ?? default, ExecutionId = a.Execution_Id }).ToArray();
        }
        cancellationToken.ThrowIfCancellationRequested();

        var buffer = new MemoryStream();
        using (var zip = new ZipArchive(buffer, ZipArchiveMode.Create, true))
        {
            var iconName = this.Icon is { Length: > 0 } ? "icon." + (this.IconExtension ?? "png") : null;
            WriteJson(zip, "upack.json", new MinimalUpackData
            {
                Name = this.PackageName ?? application.Application_Name,
                Title = this.PackageTitle ?? application.Application_Name,
                Version = this.PackageVersion,
                Description = this.TemplateDescription ?? application.Application_Description,
                ExportDate = DateTimeOffset.Now,
                BuildMasterVersion = this.TemplateVersion?.ToString(),
                Tags = this.PackageTags is { Length: > 0 } ? this.PackageTags : null,
                Icon = iconName == null ? null : "package://" + iconName
            });
            if (iconName != null)
            {
                using var iconStream = zip.CreateEntry("package/" + iconName).Open();
                iconStream.Write(this.Icon, 0, this.Icon.Length);
            }
            WriteJson(zip, "package/app.json", new ExportedApplication
            {
                Description = application.Application_Description,
                ApplicationGroup = application.ApplicationGroup_Name,
                ReleaseNumberScheme = application.ReleaseNumber_Scheme_Name,
                BuildNumberScheme = application.BuildNumber_Scheme_Name,
                AdvancedConfiguration = application.ApplicationConfiguration,
                Variables = variables.Where(v => v.Application_Id == applicationId).Select(v => new ExportedVariable(v)).ToArray()
            });
            WriteJson(zip, "package/pipelines.json", pipelines);
            WriteJson(zip, "package/release-templates.json", releaseTemplates);
            WriteJson(zip, "package/plans.json", plans);
            WriteJson(zip, "package/text-templates.json", textTemplates);
            WriteJson(zip, "package/scripts.json", scripts);
            WriteJson(zip, "package/secure-resources.json", secureResources);
            WriteJson(zip, "package/build-files.json", buildFiles);
            WriteJson(zip, "package/credentials.json", credentials);
            WriteJson(zip, "package/config-files.json", configFiles);
            WriteJson(zip, "package/privileges.json", privileges);
            WriteJson(zip, "package/resource-monitors.json", monitors);
            WriteJson(zip, "package/releases.json", releases);
            WriteJson(zip, "package/issues.json", issues);
            WriteJson(zip, "package/database-change-scripts.json", changeScripts);
            if (this.IncludeHistory)
            {
                WriteJson(zip, "package/builds.json", builds);
                WriteJson(zip, "package/promotions.json", promotions);
                WriteJson(zip, "package/executions.json", executions);
                WriteJson(zip, "package/log-scopes.json", logScopes);
                WriteJson(zip, "package/log-entries.json", logEntries);
                WriteJson(zip, "package/artifacts.json", artifacts);
            }
            WriteJson(zip, "package/counts.json", new ListCounts
            {
                Pipelines = pipelines.Length, Plans = plans.Length, TextTemplates = textTemplates.Length, ScriptAssets = scripts.Length, BuildFiles = buildFiles.Length, SecureResources = secureResources.Length,
                Credentials = credentials.Length, ConfigFiles = configFiles.Length, Privileges = privileges.Length, RepositoryMonitors = monitors.Length, Releases = releases.Length, Issues = issues.Length, ChangeScripts = changeScripts.Length,
                Builds = builds.Length, Promotions = promotions.Length, Executions = executions.Length, LogScopes = logScopes.Length, LogEntries = logEntries.Length, Artifacts = artifacts.Length
            });
        }

        log?.LogInformation($"Exported {application.Application_Name} with {variables.Count} variables, {pipelines.Length} pipelines, {plans.Length} plans, {configFiles.Length} configuration files, {releases.Length} releases and {builds.Length} builds.");
        buffer.Position = 0;
        return buffer;
    }

    private static void WriteJson(ZipArchive zip, string entryName, object value)
    {
        using var writer = new StreamWriter(zip.CreateEntry(entryName).Open(), PrivobexLib.UTF8Encoding);
        new JsonSerializer().Serialize(writer, value);
    }
}
