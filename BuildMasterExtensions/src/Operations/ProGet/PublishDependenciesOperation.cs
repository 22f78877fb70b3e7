/*
 * Scans a project file on the build agent for package dependencies, publishes them as an SBOM to a
 * ProGet server, and then records the scan results on the current build. ExecuteAsync first works
 * out the server connection and API key from a named or default credential, or from explicit URL
 * and key properties. It then fills in a missing project name and version from build variables.
 * The scanner reads files through the nested RemoteFileSystem, which wraps the agent's
 * file-operations service. Distinct dependencies are counted and published in one call, and the
 * counts, name and version are written into the build's persisted configuration XML.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.DataModels;
using Privobex.Diagnostics;
using Privobex.DependencyScan;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.Extensions.Credentials;
using Privobex.IO;
using Privobex.ProGet;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.ProGet;

[Tag("proget")]
[DisplayName("Publish Project Dependencies")]
[Description("Scans for NuGet, npm, or PyPI package dependencies of a project and sends information about them to a ProGet instance.")]
[ScriptAlias("Scan")]
[ScriptNamespace("ProGet")]
[Example(
    """
    # Publish NuGet dependencies for MyProject.csproj in the Libraries feed of the LocalProGet instance
    ProGet::Scan
    (
        Project: src/MyProject.csproj
    );
    """
)]
public sealed class PublishDependenciesOperation : ExecuteOperation
{
    /// <summary>
    /// Resolved against the execution context with ResolvePath before it is handed to the scanner.
    /// </summary>
    [Required]
    [ScriptAlias("Project")]
    [DisplayName("Project path")]
    [PlaceholderText("e.g. src/MyProject.csproj")]
    public string? ProjectFilePath { get; set; }

    [Category("Connection/Identity")]
    [ScriptAlias("To")]
    [DisplayName("ProGet connection")]
    [SuggestableValue(typeof(SecureCredentialsSuggestionProvider<ProGetServiceCredentials>))]
    [PlaceholderText("default")]
    public string? ProGetConnectionName { get; set; }

    [Category("Connection/Identity")]
    [ScriptAlias("ProGetUrl")]
    [DisplayName("ProGet base URL")]
    [PlaceholderText("Use URL from ProGet connection")]
    public string? ProGetUrl { get; set; }

    /// <summary>
    /// When set, this replaces the credential's APIKey. When empty, ExecuteAsync derives it from
    /// the credential's key, or from its user name and password.
    /// </summary>
    [ScriptAlias("ApiKey")]
    [DisplayName("API key")]
    [Category("Connection/Identity")]
    [FieldEditMode(FieldEditMode.Multiline)]
    [PlaceholderText("Use token from ProGet connection")]
    public string? ApiKey { get; set; }

    [Category("Project/Release")]
    [ScriptAlias("ProjectName")]
    [DisplayName("Project name")]
    [PlaceholderText("$ApplicationName")]
    public string? ProjectName { get; set; }

    [Category("Project/Release")]
    [ScriptAlias("Release")]
    [DisplayName("Release number")]
    [PlaceholderText("default ($ReleaseNumber.$BuildNumber or $BuildNumber)")]
    public string? ProjectVersion { get; set; }

    [Category("Project/Release")]
    [ScriptAlias("ProjectType")]
    [DisplayName("Project type")]
    [PlaceholderText("application")]
    public string? ProjectType { get; set; }

    /// <summary>
    /// Only selects the scanner. The SBOM is tagged with the type of the scanner that was actually
    /// returned, which need not equal this value when it is Default.
    /// </summary>
    [Category("Advanced")]
    [ScriptAlias("ScanType")]
    [DisplayName("Scan type")]
    [DefaultValue(DependencyScannerType.Default)]
    public DependencyScannerType ScanType { get; set; }

    /// <summary>
    /// Passed straight into the scanner arguments. The matching virtual-environment flag is always
    /// false.
    /// </summary>
    [Category("Advanced")]
    [ScriptAlias("DoNotScanNodeModules")]
    [DisplayName("Do Not Scan node_modules (npm only)")]
    public bool DoNotScanNodeModules { get; set; } = false;

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        Builds_Extended? build = null;
        ProGetServiceCredentials? service;

        // With no connection name, the default credential is tried. A missing default is accepted
        // only when ProGetUrl is given; service then stays null and the client is built later from
        // the URL and key alone.
        if (string.IsNullOrWhiteSpace(this.ProGetConnectionName))
        {
            service = ProGetServiceCredentials.TryCreateDefault();
            if (service == null && string.IsNullOrWhiteSpace(this.ProGetUrl))
            {
                this.LogError("A default ProGet connection does not exist, and no ProGetUrl was specified.");
                return;
            }
        }
        else
        {
            // The as-cast also gives null when the named credential exists but has another type,
            // so a missing connection and a wrong type both log this error.
            service = SecureCredentials.TryCreate(this.ProGetConnectionName, context) as ProGetServiceCredentials;
            if (service == null)
            {
                this.LogError($"Specified connection \"{this.ProGetConnectionName}\" is not a {nameof(ProGetServiceCredentials)}.");
                return;
            }
        }

        if (service != null)
        {
            // An explicit URL wins. An empty property is filled from the credential, otherwise the
            // credential's URL is overwritten so that GetClient later connects to it.
            if (string.IsNullOrWhiteSpace(this.ProGetUrl))
                this.ProGetUrl = service.ServiceUrl;
            else
                service.ServiceUrl = this.ProGetUrl;

            // Key precedence, for example: an APIKey on the credential is used as is; user "api"
            // with password "k" gives "k"; user "bob" with password "pw" gives "bob:pw"; with
            // neither key nor password, ApiKey stays empty.
            if (string.IsNullOrWhiteSpace(this.ApiKey))
            {
                if (!string.IsNullOrEmpty(service.APIKey))
                {
                    this.ApiKey = service.APIKey;
                }
                else if (service.UserName == "api")
                {
                    this.ApiKey = service.Password;
                }
                else if (!string.IsNullOrEmpty(service.Password))
                {
                    this.ApiKey = service.UserName + ":" + service.Password;
                }
            }
            else
            {
                service.APIKey = this.ApiKey;
            }
        }

        // The build is loaded only for a BuildMaster context that has a build id. It supplies
        // default name and version values and is the target of the metadata update at the end.
        if (context is IBuildMasterContext bmContext && bmContext.BuildId != null)
        {
            build = await DB.Builds_GetBuildByIdAsync(bmContext.BuildId);
        }

        if (string.IsNullOrEmpty(this.ProjectName) || string.IsNullOrEmpty(this.ProjectVersion))
        {
            if (build == null)
            {
                this.LogError("Project name and Release were not specified, and there is no build in the current context.");
                return;
            }

            if (string.IsNullOrEmpty(this.ProjectName))
                this.ProjectName = (await context.ExpandVariablesAsync("$ApplicationName")).AsString();

            if (string.IsNullOrEmpty(this.ProjectVersion))
            {
                var releaseNumber = (await context.ExpandVariablesAsync("$ReleaseNumber")).AsString();
                var buildNumber = (await context.ExpandVariablesAsync("$BuildNumber")).AsString();

                // With ReleaseNumber "2.1" and BuildNumber "7" the version is "2.1.7". With no
                // release number it is "7". If both are empty, ProjectVersion is left empty.
                if (!string.IsNullOrEmpty(releaseNumber))
                    this.ProjectVersion = releaseNumber + "." + buildNumber;
                else if (!string.IsNullOrEmpty(buildNumber))
                    this.ProjectVersion = buildNumber;
            }
        }

        this.LogDebug("Beginning dependency scan....");

        var projectFilePath = context.ResolvePath(this.ProjectFilePath);
        var operationsExecuter = await context.Agent.GetServiceAsync<IFileOperationsExecuter>();
        var args = new CreateDependencyScannerArgs(
            projectFilePath: projectFilePath,
            new RemoteFileSystem(operationsExecuter),
            doNotScanNodeModules: this.DoNotScanNodeModules,
            doNotScanVirtualEnv: false
        );
        var scanner = await DependencyScanner.GetScannerAsync(args, this.ScanType, context.CancellationToken);

        var dependenciesByProject = await scanner.ResolveDependenciesAsync();
        var depends = 0;
        var unstables = 0;
        if (dependenciesByProject.Count > 0)
        {
            // Flattens the dependencies of every scanned project and groups them by (Group, Name,
            // Version), so a package shared by several projects counts once. For example, Foo 1.0
            // in two projects plus Foo 2.0-beta in one gives depends 2 and unstables 1.
            foreach (var blk in dependenciesByProject
                .SelectMany(p => p.Dependencies, (p, d) => new { p, d })
                .GroupBy(a => (a.d.Group, a.d.Name, a.d.Version), a => a.d))
            {
                depends++;
                // A hyphen in the version is taken as a prerelease marker and counted as unstable.
                if (blk.Key.Version.Contains('-'))
                    unstables++;
            }

            this.LogInformation($"Found {depends} dependencies across {dependenciesByProject.Count} projects.");

            // Projects were found but held no dependencies. Only a warning is logged, and
            // publishing still goes ahead with the empty project list.
            if (depends == 0)
            {
                if (scanner.Type == DependencyScannerType.Conda)
                    this.LogWarning("No dependencies were detected. Make sure that a requirements.txt was generated using \"conda list --explicit > requirments.txt\" or \"conda list --export > requirments.txt\".");
                else
                    this.LogWarning("No dependencies were detected. Make sure that you're using the right project file, and are running this operation after building (e.g. dotnet build/publish) or restoring (e.g. pip install)");
            }

            this.LogDebug($"Publishing to ProGet project \"{this.ProjectName}\" (Release \"{this.ProjectVersion}\")...");
            // Uses the credential's client when one was resolved, otherwise a client built from
            // the explicit URL and key. The project type defaults to "application", and the
            // scanner type is sent lowercased.
            await ((service != null ? service.GetClient() : new ProGetClient(this.ProGetUrl!, this.ApiKey!))).PublishSbomAsync(
                dependenciesByProject,
                new PackageConsumer
                {
                    Name = this.ProjectName,
                    Version = this.ProjectVersion
                },
                AH.CoalesceString(this.ProjectType, "application"),
                scanner.Type.ToString().ToLowerInvariant()
                );

            this.LogInformation("Dependencies successfully published.");
        }
        else
        {
            // Nothing is published here, but the build metadata below is still updated, with zero
            // counts.
            this.LogWarning("No projects found.");
        }

        // Without a build in context there is nowhere to store the scan results.
        if (build == null)
            return;

        this.LogDebug("Updating build metadata....");

        // The existing configuration is deserialized so that its other settings survive the
        // rewrite. If there is no XML, or it is not a BuildConfiguration, a new one is used.
        var config = build.BuildConfiguration_Xml != null ? Persistence.DeserializeFromPersistedObjectXml(build.BuildConfiguration_Xml!) as BuildConfiguration : null;
        if (config == null)
            config = new BuildConfiguration();

        config.PGProject = this.ProjectName;
        config.PGVersion = this.ProjectVersion;
        // Each scan overwrites the previous project, version, time and counts.
        config.PGLastScan = DateTime.UtcNow;
        config.PGLastCount = depends;
        config.PGLastUnstable = unstables;

        await DB.Builds_SetBuildConfigAsync(build.Build_Id, Persistence.SerializeToPersistedObjectXml(config));
    }

    /// <summary>
    /// Shows the project path and the target. The URL is shown when set, otherwise the connection
    /// name.
    /// </summary>
    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        return new ExtendedRichDescription(
            new RichDescription(
                "Record project dependencies for ",
                new DirectoryHilite(config[nameof(this.ProjectFilePath)])
            ),
            new RichDescription(
                "and publish information to ",
                new Hilite(AH.CoalesceString(config[nameof(this.ProGetUrl)], config[nameof(this.ProGetConnectionName)]))
            )
        );
    }

    /// <summary>
    /// Adapts the agent's file operations to ISourceFileSystem, so the scanners read files on the
    /// agent that runs the operation.
    /// </summary>
    private sealed class RemoteFileSystem(IFileOperationsExecuter fileOps) : ISourceFileSystem
    {
        public string Combine(string path1, string path2) => fileOps.CombinePath(path1, path2);

        public ValueTask<bool> FileExistsAsync(string path, CancellationToken cancellationToken) => new(fileOps.FileExistsAsync(path));

        public async IAsyncEnumerable<SimpleFileInfo> FindFilesAsync(string path, string filter, bool recursive, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // A recursive search matches the filter at the root and, through a "**" prefix joined
            // with the agent's separator, under any subdirectory. For example, "*.csproj" gives
            // the masks "*.csproj" and "**" + separator + "*.csproj".
            var maskingContext = new MaskingContext(recursive ? [filter, fileOps.CombinePath("**", filter)] : [filter]);
            foreach (var file in await fileOps.GetFileSystemInfosAsync(path, maskingContext))
            {
                // Only file entries are yielded; directory entries from the listing are skipped.
                if (file is SlimFileInfo f)
                    yield return new SimpleFileInfo(f.FullName, f.LastWriteTimeUtc);
            }
        }

        public string GetDirectoryName(string path) => PathEx.GetDirectoryName(path)!;

        public string GetFileName(string path) => PathEx.GetFileName(path)!;

        public string GetFileNameWithoutExtension(string path) => Path.GetFileNameWithoutExtension(path);

        public bool IsDirectoryAsync(string path) => fileOps.GetAttributes(path).HasFlag(FileAttributes.Directory);

        /// <summary>
        /// FileMode.Open makes a missing file fail rather than be created.
        /// </summary>
        public Task<Stream> OpenReadAsync(string path, CancellationToken cancellationToken) => fileOps.OpenFileAsync(path, FileMode.Open, FileAccess.Read);
    }
}
