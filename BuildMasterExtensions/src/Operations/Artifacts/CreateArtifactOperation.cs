/*
 * Checks that artifacts are enabled and that an agent is present, and, unless Overwrite is set,
 * that the build has no artifact with the same name. It then lists the resolved source directory
 * through the agent's file service and filters the entries by masks and by system/hidden
 * attributes. Matched files, plus directories with no matched file directly inside, are zipped
 * into a temporary stream, which is then copied into the stream returned by
 * Artifact.CreateArtifactAsync. ExecuteAsync updates totalBytes and bytesTransferred through
 * Interlocked so GetProgress can read them while the copy runs.
 */
using System.ComponentModel;
using System.IO.Compression;
using Privobex.Agents;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.IO;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Artifacts;

/// <summary>
/// Creates a new artifact.
/// </summary>
[DisplayName("Create Artifact")]
[Description("Collects files in the specified directory, compresses them in a zip file, and saves it to the artifact library.")]
[ScriptAlias("Create-Artifact")]
[DefaultProperty(nameof(ArtifactName))]
[Tag("files")]
public sealed class CreateArtifactOperation : ExecuteOperation
{
    /// <summary>
    /// Sum of the sizes of all matched files, set once before zipping. While it is zero,
    /// GetProgress reports nothing.
    /// </summary>
    private long totalBytes;
    /// <summary>
    /// Running count of file bytes written into the zip. It grows only after a whole file is
    /// copied, so progress advances one file at a time.
    /// </summary>
    private long bytesTransferred;

    [DefaultValue("Default")]
    [ScriptAlias("Name")]
    [DisplayName("Artifact name")]
    public string? ArtifactName { get; set; }
    [ScriptAlias("From")]
    [DisplayName("From directory")]
    [PlaceholderText("$WorkingDirectory")]
    [FieldEditMode(FieldEditMode.FileFromDirectory)]
    public string? SourceDirectory { get; set; }
    [Category("File Masks")]
    [ScriptAlias("Include")]
    [DisplayName("Include files")]
    [Description("See <a href=\"http://docs.example/support/kb/1119\" target=\"_blank\">KB#1119</a> to learn more about masking syntax.")]
    [DefaultValue("**")]
    public IEnumerable<string>? Includes { get; set; }
    [Category("File Masks")]
    [ScriptAlias("Exclude")]
    [DisplayName("Exclude files")]
    [Description("See <a href=\"http://docs.example/support/kb/1119\" target=\"_blank\">KB#1119</a> to learn more about masking syntax.")]
    public IEnumerable<string>? Excludes { get; set; }

    [Category("Advanced")]
    [ScriptAlias("Verbose")]
    [DisplayName("Verbose logging")]
    [Description("Logs every file added to the artifact, which may be helpful for logging purposes.")]
    public bool VerboseLogging { get; set; }

    [Category("Advanced")]
    [ScriptAlias("IgnoreEmptyArtifact")]
    [DisplayName("Ignore empty artifact warning")]
    [Description("A warning will be logged if no files are captured unless this option is set")]
    public bool IgnoreEmptyArtifact { get; set; }

    [Category("Advanced")]
    [ScriptAlias("Overwrite")]
    [PlaceholderText("false")]
    public bool Overwrite { get; set; }

    [Category("Advanced")]
    [PlaceholderText("false")]
    [ScriptAlias("IncludeSystemFiles")]
    [DisplayName("Include system files")]
    public bool IncludeSystemFiles { get; set; }

    [Category("Advanced")]
    [PlaceholderText("false")]
    [ScriptAlias("IncludeHiddenFiles")]
    [DisplayName("Include hidden files")]
    public bool IncludeHiddenFiles { get; set; }

    public override async Task ExecuteAsync(IOperationExecutionContext context)
    {
        if (context is not IBuildMasterContext bmContext)
            throw new NotSupportedException("An instance of IBuildMasterContext is required for this operation");

        // The application's own storage mode is used when TryCreate yields one. Otherwise the
        // global configured mode decides.
        if ((Applications.ApplicationConfiguration.TryCreate(bmContext.ApplicationId)?.ArtifactStorageMode ?? BuildMasterConfig.Artifacts.Mode) == ArtifactStorageMode.None)
        {
            this.LogError("Artifacts are disabled for this application, and the Create-Artifact operation cannot be used.");
            return;
        }

        if (context.Agent == null)
        {
            this.LogError("Server context is required to create an artifact.");
            return;
        }

        if (!this.Overwrite)
        {
            // BuildId is assumed to have a value here. The name check runs only without Overwrite,
            // and it stops the operation before any file is read.
            var artifact = DB.Artifacts_GetArtifactByBuildId(bmContext.BuildId!.Value, this.ArtifactName);
            if (artifact != null)
            {
                this.LogError("An artifact named \"" + this.ArtifactName + "\" already exists for this build. To resolve this error, either delete the existing artifact from the build, or set \"Overwrite\" to true on this operation.");
                return;
            }
        }

        var fileOps = context.Agent.GetService<IFileOperationsExecuter>();
        var sourcePath = context.ResolvePath(this.SourceDirectory);
        // Makes sure the source directory exists before it is listed.
        await fileOps.CreateDirectoryAsync(sourcePath);

        this.LogInformation("Getting list of files in " + sourcePath + " to add to artifact...");

        // The listing returns directories as well as files, both filtered by the Includes and
        // Excludes masks.
        var files = await fileOps.GetFileSystemInfosAsync(sourcePath, new MaskingContext(this.Includes, this.Excludes));

        var matches = files.Where(e =>
        {
            // The attribute filters apply to directories as well as files.
            if (!this.IncludeSystemFiles && e.Attributes.HasFlag(System.IO.FileAttributes.System)) return false;
            if (!this.IncludeHiddenFiles && e.Attributes.HasFlag(System.IO.FileAttributes.Hidden)) return false;
            return true;
        }).ToList();

        // Only SlimFileInfo entries contribute sizes. Directories count toward matches.Count but
        // add no bytes.
        Interlocked.Exchange(ref this.totalBytes, matches.OfType<SlimFileInfo>().Sum(f => f.Size));
        this.LogDebug($"Found {matches.Count} matches ({this.totalBytes} bytes total).");

        // Holds only each matched file's direct parent, compared case-insensitively. For a single
        // file a/b/x.txt, "a/b" is in the set but "a" is not, so a matched "a" still gets its own
        // "a/" entry below.
        var directoriesThatAreNotEmpty = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var f in matches.OfType<SlimFileInfo>())
            directoriesThatAreNotEmpty.Add(f.DirectoryName);

        // zip is created to temp file first so that Artifact can be created with the knowledge of the file size
        using (var tempStream = TemporaryStream.Create(this.totalBytes))
        {
            // leaveOpen is true so tempStream survives disposal of the archive. The archive's
            // final zip data is written at that disposal, so the stream is read only after this
            // block ends.
            using (var zipFile = new ZipArchive(tempStream, ZipArchiveMode.Create, true))
            {
                foreach (var info in matches)
                {
                    // Cancellation is checked before each entry, and the file copy below also
                    // honours the token.
                    context.CancellationToken.ThrowIfCancellationRequested();

                    if (info is SlimFileInfo fileInfo)
                    {
                        if (this.VerboseLogging)
                            this.LogDebug("Capturing file " + fileInfo.FullName + "...");

                        using (var fileStream = await fileOps.OpenFileAsync(fileInfo.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read).ConfigureAwait(false))
                        {
                            // The entry name is the file's path relative to the source directory.
                            var zipEntry = zipFile.CreateEntry(GetZipEntryPath(sourcePath, fileInfo.FullName));
                            // LastWriteTimeUtc is stamped with a zero offset so the entry time
                            // stays in UTC.
                            zipEntry.LastWriteTime = new DateTimeOffset(info.LastWriteTimeUtc, TimeSpan.Zero);

                            // Copies the file in 64 KiB (0x10000) buffers.
                            using (var zipEntryStream = zipEntry.Open())
                                await fileStream.CopyToAsync(zipEntryStream, 0x10000, context.CancellationToken).ConfigureAwait(false);
                        }

                        // Counted only after the file's copy completes.
                        Interlocked.Add(ref this.bytesTransferred, fileInfo.Size);
                    }
                    else if (!directoriesThatAreNotEmpty.Contains(info.FullName))
                    {
                        if (this.VerboseLogging)
                            this.LogDebug("Capturing empty directory " + info.FullName + "...");
                        // The trailing slash marks the entry as a directory inside the zip.
                        zipFile.CreateEntry(GetZipEntryPath(sourcePath, info.FullName) + "/");
                    }
                }
            }

            // Writing left the position at the end, so the stream must be rewound before it can be
            // copied out.
            tempStream.Position = 0;

            this.LogDebug("Creating artifact...");

            // The full zip length is known at this point and is passed when the artifact is
            // created.
            using (var stream = await Artifact.CreateArtifactAsync(bmContext, this.ArtifactName, tempStream.Length, this.Overwrite))
                await tempStream.CopyToAsync(stream);
        }

        // An empty zip has already been stored by this point. This branch only decides whether to
        // log a warning or a debug message.
        if (matches.Count == 0)
        {
            if (this.IgnoreEmptyArtifact)
                this.LogDebug("There were no files or directories captured in this artifact.");
            else
                this.LogWarning("There were no files or directories captured in this artifact. Try changing the source path where files are captured (\"From\"), or the file filters (\"Includes\" and \"Excludes\").");
        }
    }

    public override OperationProgress GetProgress()
    {
        long total = Interlocked.Read(ref this.totalBytes);
        long transferred = Interlocked.Read(ref this.bytesTransferred);

        // Before totalBytes is set, or when every matched file is empty, null is returned and no
        // division by zero happens.
        if (total == 0)
            return null!;

        // Example: with total 200 and transferred 50, the percentage is 25 and the message reports
        // the formatted size of the remaining 150 bytes.
        return new OperationProgress((int)(100.0 * transferred / total), AH.FormatSize(total - transferred) + " remaining");
    }

    protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
    {
        // Builds the text from raw configuration values. Includes and Excludes are cast straight
        // to string[].
        return new ExtendedRichDescription(
            new RichDescription(
                "Create ",
                new Hilite(config["ArtifactName"])!,
                " artifact"
            ),
            new RichDescription(
                "from ",
                new MaskHilite(
                    (string[])config[nameof(this.Includes)],
                    (string[])config[nameof(this.Excludes)]),
                " in ",
                new DirectoryHilite(config[nameof(this.SourceDirectory)]))
            );
    }

    /// <summary>
    /// Expects sourcePath to begin with sourceDirectory. For "C:\src" and "C:\src\bin\a.dll" the
    /// cut gives "\bin\a.dll", which becomes "/bin/a.dll" and then "bin/a.dll".
    /// </summary>
    private static string GetZipEntryPath(string sourceDirectory, string sourcePath)
    {
        return sourcePath[sourceDirectory.Length..].Replace('\\', '/').TrimStart('/');
    }
}
