using System.IO;
using System.IO.Compression;
using System.Threading;
using Newtonsoft.Json;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Packages;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// Exports applications as universal packages that <see cref="ImportApplicationExecution"/>
/// reads back: upack.json at the root, and package/app.json (the application, its settings and
/// its variables), package/pipelines.json (its own pipelines), plans.json (its plans and modules),
/// text-templates.json, scripts.json, secure-resources.json and package/counts.json beside it.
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
        var items = RaftItems.GetItems(applicationId, RaftItemType.Plan, RaftItemType.Module, RaftItemType.TextTemplate, RaftItemType.Script).Select(i => i.Item).ToList();
        var plans = items.Where(i => i.ItemType is RaftItemType.Plan or RaftItemType.Module).Select(i => new ExportedPlan(i)).ToArray();
        var textTemplates = items.Where(i => i.ItemType == RaftItemType.TextTemplate).Select(i => new ExportedTextTemplate(i)).ToArray();
        var scripts = items.Where(i => i.ItemType == RaftItemType.Script).Select(i => new ExportedScriptAsset(i)).ToArray();
        var secureResources = DB.SecureResources_GetSecureResources(applicationId).Where(r => r.Application_Id == applicationId).Select(r => new ExportedSecureResource(r)).ToArray();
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
            WriteJson(zip, "package/plans.json", plans);
            WriteJson(zip, "package/text-templates.json", textTemplates);
            WriteJson(zip, "package/scripts.json", scripts);
            WriteJson(zip, "package/secure-resources.json", secureResources);
            WriteJson(zip, "package/counts.json", new ListCounts { Pipelines = pipelines.Length, Plans = plans.Length, TextTemplates = textTemplates.Length, ScriptAssets = scripts.Length, SecureResources = secureResources.Length });
        }

        log?.LogInformation($"Exported {application.Application_Name} with {variables.Count} variables, {pipelines.Length} pipelines and {plans.Length} plans.");
        buffer.Position = 0;
        return buffer;
    }

    private static void WriteJson(ZipArchive zip, string entryName, object value)
    {
        using var writer = new StreamWriter(zip.CreateEntry(entryName).Open(), PrivobexLib.UTF8Encoding);
        new JsonSerializer().Serialize(writer, value);
    }
}
