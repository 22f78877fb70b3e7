using System.IO;
using System.IO.Compression;
using System.Threading;
using Newtonsoft.Json;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.BuildMaster.Pipelines;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications.ImportExport;

/// <summary>
/// Exports applications as universal packages that <see cref="ImportApplicationExecution"/>
/// reads back: upack.json at the root, and package/app.json (the application, its settings and
/// its variables), package/pipelines.json (its own pipelines) and package/counts.json beside it.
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
        if (string.IsNullOrEmpty(this.OutputDirectory))
        {
            context.Log.LogError("No output directory is set; packages can only be written to a folder.");
            return;
        }

        Directory.CreateDirectory(this.OutputDirectory);
        foreach (var applicationId in this.ApplicationIds ?? [])
        {
            var application = DB.Applications_GetApplication(applicationId);
            if (application == null)
            {
                context.Log.LogError($"Could not find application ID={applicationId}.");
                continue;
            }

            var path = Path.Combine(this.OutputDirectory, $"{this.PackageName ?? application.Application_Name}-{this.PackageVersion}.upack");
            context.Log.LogInformation($"Exporting {application.Application_Name} to {path}...");
            using var stream = await this.ExportApplicationAsync(applicationId, context.Log, context.CancellationToken);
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
            WriteJson(zip, "package/counts.json", new ListCounts { Pipelines = pipelines.Length });
        }

        log?.LogInformation($"Exported {application.Application_Name} with {variables.Count} variables and {pipelines.Length} pipelines.");
        buffer.Position = 0;
        return buffer;
    }

    private static void WriteJson(ZipArchive zip, string entryName, object value)
    {
        using var writer = new StreamWriter(zip.CreateEntry(entryName).Open(), PrivobexLib.UTF8Encoding);
        new JsonSerializer().Serialize(writer, value);
    }
}
