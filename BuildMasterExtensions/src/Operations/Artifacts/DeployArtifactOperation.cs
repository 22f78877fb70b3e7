using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.Extensibility;
using Privobex.Extensibility.Operations;
using Privobex.IO;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.Artifacts
{
    [DisplayName("Deploy Artifact")]
    [Description("Retrieves the specified artifact from the artifact library and deploys it to a directory.")]
    [ScriptAlias("Deploy-Artifact")]
    [Tag("files")]
    [DefaultProperty(nameof(ArtifactName))]
    [Note("Specifying \"latest\" as the source package number will attempt to retrieve the artifact from the most recently created build, whereas \"furthest\" will use the one that has been deployed to the furthest environment in the pipeline.")]
    public sealed class DeployArtifactOperation : ExecuteOperation
    {
        private long totalBytes;
        private long bytesTransferred;

        [ScriptAlias("Name")]
        [DisplayName("Artifact name")]
        [DefaultValue("Default")]
        public string ArtifactName { get; set; } = null!;

        [ScriptAlias("To")]
        [DisplayName("To directory")]
        [PlaceholderText("$WorkingDirectory")]
        [FieldEditMode(FieldEditMode.ServerDirectoryPath)]
        public string TargetDirectory { get; set; } = null!;

        [Category("Source")]
        [ScriptAlias("Application")]
        [DisplayName("Application name")]
        [PlaceholderText("$ApplicationName")]
        public string? ApplicationName { get; set; }

        [Category("Source")]
        [ScriptAlias("Release")]
        [DisplayName("Release number")]
        [PlaceholderText("$ReleaseNumber")]
        public string? ReleaseNumber { get; set; }

        [Category("Source")]
        [ScriptAlias("Build")]
        [ScriptAlias("Package", Obsolete = true)]
        [DisplayName("Build number")]
        [PlaceholderText("$BuildNumber")]
        [Description("Valid values are specific build numbers, or \"furthest\" or \"latest\".")]
        public string? BuildNumber { get; set; }

        [Category("Advanced")]
        [ScriptAlias("DeployAsZipFile")]
        [DisplayName("Deploy as zip file")]
        [Description("When set to \"true\", the This field is only used when deploying as a zip file.")]
        public string DeployAsZipFile { get; set; } = null!;

        /// <summary>
        /// Null means extract. "true" in any case maps to "&lt;ArtifactName&gt;.zip", "false" or
        /// empty means no zip, and any other value is used as the file name itself.
        /// </summary>
        private string? TargetName
        {
            get
            {
                if (string.IsNullOrEmpty(this.DeployAsZipFile) || string.Equals(this.DeployAsZipFile, bool.FalseString, StringComparison.OrdinalIgnoreCase))
                    return null;
                if (string.Equals(this.DeployAsZipFile, bool.TrueString, StringComparison.OrdinalIgnoreCase))
                    return this.ArtifactName + ".zip";
                return this.DeployAsZipFile;
            }
        }

        [Category("Advanced")]
        [ScriptAlias("TransferAll")]
        [DisplayName("Transfer all files")]
        [Description("By default, files will only be transferred if the last modified date or file size has changed. If set to true, all files will be transferred regardless if they have been modified.<br /><br />This value should generally be set to false, except when it would take more time to compare the files than simply transferring and overwriting them all (i.e. the artifact contains thousands of small files).")]
        public bool TransferAllFiles { get; set; }

        [Category("Advanced")]
        [ScriptAlias("DoNotClearTarget")]
        [DisplayName("Do not clear target")]
        public bool DoNotClearTargetDirectory { get; set; }

        [Category("Advanced")]
        [ScriptAlias("Verbose")]
        [DisplayName("Verbose logging")]
        public bool VerboseLogging { get; set; }

        [Category("Advanced")]
        [ScriptAlias("OverwriteReadOnly")]
        [DisplayName("Overwrite read-only files")]
        public bool IgnoreReadOnly { get; set; }

        [Category("Advanced")]
        [ScriptAlias("OptimizedFileTransfer")]
        [DisplayName("Use optimized file transfer")]
        [Description("Transfers artifact files using a new implementation that increases performance. This feature is still experimental, so verify results before using in production. This option is ignored if TransferAllFiles is true.")]
        public bool OptimizedFileTransfer { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            if (context is not IBuildMasterContext)
                throw new NotSupportedException("An instance of IBuildMasterContext is required for this operation.");

            // Transferring all files extracts the artifact, while a zip target keeps it packed.
            // Both together have no single meaning, so the operation stops with an error.
            if (this.TransferAllFiles && this.TargetName != null)
            {
                this.LogError("TransferAll and DeployAsZipFile properties cannot both be set to true because the behavior is ambiguous.");
                return;
            }

            var artifact = this.FindArtifact(context);
            if (artifact == null)
                return;

            if (!await artifact.FileExistsAsync())
            {
                this.LogError("Artifact file not found at expected path (" + artifact.FullPath + "). It may have been purged as part of a retention policy.");
                return;
            }

            var fileOps = await context.Agent.GetServiceAsync<IFileOperationsExecuter>();
            var targetPath = context.ResolvePath(this.TargetDirectory);
            // '/' is taken to mean a case-sensitive file system; any other separator is compared
            // case-insensitively.
            var comparer = fileOps.DirectorySeparator == '/' ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;

            if (this.VerboseLogging)
                this.LogDebug("Ensuring that " + targetPath + " exists...");
            // The target is created up front so listing it in the extract paths and opening a zip
            // file in it do not fail on a first deploy.
            await fileOps.CreateDirectoryAsync(targetPath);

            if (this.VerboseLogging)
                this.LogDebug("Artifact file is " + artifact.FullPath);

            if (this.TransferAllFiles)
            {
                var baseWorkingDirectory = await fileOps.GetBaseWorkingDirectoryAsync();
                var stagedZipFile = fileOps.CombinePath(baseWorkingDirectory, Guid.NewGuid().ToString("N").ToLowerInvariant() + ".zip");
                await StageZipAndDeployAsync(stagedZipFile, !this.DoNotClearTargetDirectory);
            }
            else if (this.TargetName != null)
            {
                var targetZipFile = fileOps.CombinePath(targetPath, this.TargetName);
                // A custom name without a ".zip" suffix gets one appended. Example: "pkg" becomes
                // "pkg.zip", while "Pkg.ZIP" is left as is.
                if (!this.TargetName!.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    targetZipFile += ".zip";

                this.LogInformation($"Deploying {this.ArtifactName} artifact as zip file to {AH.CoalesceString(this.TargetDirectory, "working directory")}...");
                this.LogDebug("Deploying artifact to \"" + targetPath + "\"..");

                using var sourceStream = await artifact.OpenAsync();
                using var targetStream = await fileOps.OpenFileAsync(targetZipFile, FileMode.Create, FileAccess.Write);
                await sourceStream.CopyToAsync(targetStream, 65536, context.CancellationToken);
            }
            else
            {
                if (this.OptimizedFileTransfer)
                {
                    await DeployOptimizedAsync();
                }
                else
                {
                    await DeployAsync();
                }
            }

            this.LogInformation("Artifact deployed.");

            // Copies the whole artifact to a staging zip on the agent, optionally clears the
            // target, then extracts. The staged zip is deleted whether or not this succeeds. A
            // failed delete only logs a warning, and the original exception is rethrown with its
            // stack trace preserved.
            async Task StageZipAndDeployAsync(string stagedZipFile, bool clearTarget)
            {
                this.LogInformation($"Deploying all files in {this.ArtifactName} artifact to {AH.CoalesceString(this.TargetDirectory, "working directory")}...");

                Exception? exception = null;
                try
                {
                    this.LogDebug("Staging artifact on agent at: " + stagedZipFile);
                    using (var sourceArtifactStream = await artifact.OpenAsync(default))
                    using (var stagingFileStream = await fileOps.OpenFileAsync(stagedZipFile, FileMode.Create, FileAccess.Write))
                    {
                        this.LogDebug("Transferring artifact file...");
                        await sourceArtifactStream.CopyToAsync(stagingFileStream, 64 * 1024, context.CancellationToken);
                    }
                    this.LogDebug("Artifact transferred.");

                    if (clearTarget)
                    {
                        this.LogDebug("Clearing target directory...");
                        await fileOps.ClearDirectoryAsync(targetPath);
                    }

                    this.LogDebug("Extracting artifact to: " + targetPath);
                    await fileOps.ExtractZipFileAsync(stagedZipFile, targetPath, this.IgnoreReadOnly ? FileCreationOptions.Overwrite | FileCreationOptions.RemoveReadOnly : FileCreationOptions.Overwrite);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }

                this.LogDebug("Deleting staged zip file...");
                try
                {
                    await fileOps.DeleteFileAsync(stagedZipFile);
                }
                catch (Exception deleteEx)
                {
                    this.LogWarning("Error deleting staged zip file: " + deleteEx.Message);
                }

                // The rethrow comes after the cleanup so a transfer or extract failure is not
                // hidden by, or does not skip, deletion of the staged file.
                if (exception != null)
                    ExceptionDispatchInfo.Capture(exception).Throw();
            }

            async Task DeployOptimizedAsync()
            {
                this.LogInformation($"Deploying {this.ArtifactName} artifact to {AH.CoalesceString(this.TargetDirectory, "working directory")}...");

                this.LogDebug($"Getting list of files in {targetPath}...");
                var targetItems = fileOps.GetFileSystemInfos(targetPath, MaskingContext.IncludeAll);
                // Keys use the agent's path comparer: ordinal on '/' agents and case-insensitive
                // otherwise. On Windows-style agents, "A.txt" in the zip therefore matches an
                // existing "a.txt". A target listing with two names differing only by case on a
                // case-insensitive comparer would throw here.
                var targetItemMap = targetItems.ToDictionary(f => f.FullName, comparer);
                this.LogDebug($"Directory {targetPath} currently contains {targetItemMap.Count} items.");

                var included = new HashSet<string>(comparer);

                bool IsntRelatedToDeployment(SlimFileSystemInfo f) => !included.Contains(f.FullName);

                var c = fileOps.DirectorySeparator;

                var baseWorkingDirectory = await fileOps.GetBaseWorkingDirectoryAsync();
                var stagedZipFile = fileOps.CombinePath(baseWorkingDirectory, Guid.NewGuid().ToString("N").ToLowerInvariant() + ".zip");

                var deleteFiles = new List<string>();
                var deleteDirectories = new List<string>();

                using (var zipArchive = await artifact.OpenZipAsync(context.CancellationToken))
                {
                    // Only new or changed entries are written into a staged zip in the agent's
                    // base working directory, so a single transfer and extraction replaces many
                    // per-file remote writes. The staged file gets a random GUID name to avoid
                    // clashing with other runs.
                    using (var zipStagingArchive = new ZipArchive(await fileOps.OpenFileAsync(stagedZipFile, FileMode.Create, FileAccess.Write), ZipArchiveMode.Create))
                    {
                        foreach (var entry in zipArchive.Entries)
                        {
                            context.CancellationToken.ThrowIfCancellationRequested();

                            if (!IsRelativeEntryPath(entry.FullName))
                            {
                                this.LogError("Artifact entry \"" + entry.FullName + "\" would be written outside of " + targetPath + "; skipping.");
                                continue;
                            }

                            // Zip entries always use '/', so it is swapped for the agent separator
                            // before combining. The trailing separator of directory entries is
                            // trimmed so the key matches the listing's FullName form.
                            var fullName = fileOps.CombinePath(targetPath, entry.FullName.Replace('/', c)).TrimEnd(c);
                            var existingTarget = targetItemMap.GetValueOrDefault(fullName);

                            // Every ancestor directory of an entry is marked as included, so the
                            // cleanup pass keeps folders that hold deployed files even when the
                            // zip has no explicit directory entry for them.
                            foreach (var path in GetFullPathWithParentPaths(targetPath, fullName))
                                included.Add(path);

                            if (entry.IsDirectory())
                            {
                                // An existing file where the zip has a directory must be removed
                                // first, or the directory could not be created over it.
                                if (existingTarget is SlimFileInfo)
                                {
                                    if (this.VerboseLogging)
                                        this.LogDebug("Deleting file " + fullName + "...");

                                    deleteFiles.Add(existingTarget.FullName);
                                }

                                if (this.VerboseLogging)
                                    this.LogDebug("Creating directory " + fullName + "...");

                                zipStagingArchive.CreateEntry(entry.NormalizedFullName());
                                continue;
                            }
                            else if (existingTarget is SlimDirectoryInfo)
                            {
                                if (this.VerboseLogging)
                                    this.LogDebug("Deleting file " + fullName + "...");

                                deleteDirectories.Add(existingTarget.FullName);
                                existingTarget = null;
                            }

                            // A file is skipped only when both its timestamp and size equal the
                            // entry's. The timestamp is compared through LastWriteTime.DateTime,
                            // so it depends on the agent reporting times that match the zip's
                            // stored clock.
                            if (existingTarget is SlimFileInfo fi
                                && fi.LastWriteTimeUtc == entry.LastWriteTime.DateTime
                                && fi.Size == entry.Length)
                            {
                                if (this.VerboseLogging)
                                    this.LogDebug("Skipping file " + fullName + "...");

                                continue;
                            }

                            if (this.VerboseLogging)
                                this.LogDebug("Deploying file " + fullName + "...");

                            var stagedEntry = zipStagingArchive.CreateEntry(entry.NormalizedFullName());
                            stagedEntry.LastWriteTime = entry.LastWriteTime;
                            using (var sourceEntryStream = entry.Open())
                            using (var stagedEntryStream = stagedEntry.Open())
                            {
                                await sourceEntryStream.CopyToAsync(stagedEntryStream, 65536, context.CancellationToken);
                            }
                        }

                        // Deletions happen before the staged zip is extracted, so replaced
                        // file/directory conflicts are gone when extraction writes the new items.
                        // Entries from deleteFiles and deleteDirectories are merged with the
                        // unrelated items and made distinct, so no path is deleted twice.
                        if (!this.DoNotClearTargetDirectory || deleteFiles.Count > 0 || deleteDirectories.Count > 0)
                        {
                            var delete = targetItemMap.Values
                                .Where(f => !this.DoNotClearTargetDirectory && IsntRelatedToDeployment(f))
                                .ToArray();

                            string[] files = delete.OfType<SlimFileInfo>()
                                .Select(f => f.FullName)
                                .Concat(deleteFiles)
                                .Distinct()
                                .ToArray();
                            if (files.Length > 0)
                            {
                                if (this.VerboseLogging)
                                    this.LogDebug($"Deleting {files.Length} files from {targetPath}...");
                                await fileOps.DeleteFilesAsync(files);
                            }

                            string[] directories = delete.OfType<SlimDirectoryInfo>()
                                .Select(f => f.FullName)
                                .Concat(deleteDirectories)
                                .Distinct()
                                .ToArray();
                            if (directories.Length > 0)
                            {
                                if (this.VerboseLogging)
                                    this.LogDebug($"Deleting {directories.Length} directories from {targetPath}...");
                                await fileOps.DeleteDirectoriesAsync(directories);
                            }
                        }
                    }
                }

                // clearTarget is false here because leftovers were already removed selectively
                // above. Clearing now would drop the unchanged files that were skipped and not
                // staged.
                await StageZipAndDeployAsync(stagedZipFile, false);
            }

            async Task DeployAsync()
            {
                this.LogInformation($"Deploying {this.ArtifactName} artifact to {AH.CoalesceString(this.TargetDirectory, "working directory")}...");

                this.LogDebug($"Getting list of files in {targetPath}...");
                var targetItems = fileOps.GetFileSystemInfos(targetPath, MaskingContext.IncludeAll);
                var targetItemMap = targetItems.ToDictionary(f => f.FullName, comparer);
                this.LogDebug($"Directory {targetPath} currently contains {targetItemMap.Count} items.");

                var included = new HashSet<string>(comparer);

                bool IsntRelatedToDeployment(SlimFileSystemInfo f) => !included.Contains(f.FullName);

                var c = fileOps.DirectorySeparator;
                using (var zipArchive = await artifact.OpenZipAsync(context.CancellationToken))
                {
                    // totalBytes and bytesTransferred are updated with Interlocked so they can be
                    // read from another thread while this runs. Skipped files count as
                    // transferred, so progress reaches the total even when nothing is copied.
                    Interlocked.Exchange(ref this.totalBytes, zipArchive.Entries.Sum(e => e.Length));

                    foreach (var entry in zipArchive.Entries)
                    {
                        context.CancellationToken.ThrowIfCancellationRequested();

                        if (!IsRelativeEntryPath(entry.FullName))
                        {
                            this.LogError("Artifact entry \"" + entry.FullName + "\" would be written outside of " + targetPath + "; skipping.");
                            continue;
                        }

                        var fullName = fileOps.CombinePath(targetPath, entry.FullName.Replace('/', c)).TrimEnd(c);
                        var existingTarget = targetItemMap.GetValueOrDefault(fullName);

                        foreach (var path in GetFullPathWithParentPaths(targetPath, fullName))
                            included.Add(path);

                        if (entry.IsDirectory())
                        {
                            if (existingTarget is SlimFileInfo f)
                            {
                                if (this.VerboseLogging)
                                    this.LogDebug("Deleting file " + fullName + "...");

                                await fileOps.DeleteFileAsync(f.FullName);
                            }

                            if (this.VerboseLogging)
                                this.LogDebug("Creating directory " + fullName + "...");

                            await fileOps.CreateDirectoryAsync(fullName);
                            continue;
                        }
                        else if (existingTarget is SlimDirectoryInfo d)
                        {
                            if (this.VerboseLogging)
                                this.LogDebug("Deleting file " + fullName + "...");

                            await fileOps.DeleteDirectoryAsync(d.FullName);
                            existingTarget = null;
                        }

                        if (existingTarget is SlimFileInfo fi
                            && fi.LastWriteTimeUtc == entry.LastWriteTime.DateTime
                            && fi.Size == entry.Length)
                        {
                            Interlocked.Add(ref this.bytesTransferred, entry.Length);

                            if (this.VerboseLogging)
                                this.LogDebug("Skipping file " + fullName + "...");

                            continue;
                        }

                        if (this.VerboseLogging)
                            this.LogDebug("Deploying file " + fullName + "...");

                        // The parent directory is created because the zip may list a file without
                        // a directory entry for its folder.
                        await fileOps.CreateDirectoryAsync(PathEx.GetDirectoryName(fullName)!);

                        // When OverwriteReadOnly is set, a read-only flag is cleared before
                        // opening with FileMode.Create, which would otherwise fail on that file.
                        if (this.IgnoreReadOnly && await fileOps.FileExistsAsync(fullName))
                        {
                            var attributes = await fileOps.GetAttributesAsync(fullName);
                            if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                await fileOps.SetAttributesAsync(fullName, attributes & ~FileAttributes.ReadOnly);
                        }

                        using (var targetStream = await fileOps.OpenFileAsync(fullName, FileMode.Create, FileAccess.Write))
                        using (var sourceEntryStream = entry.Open())
                        {
                            await sourceEntryStream.CopyToAsync(targetStream, 65536, context.CancellationToken);
                        }

                        // The entry's timestamp is stamped onto the written file so the next run's
                        // time-and-size comparison can skip it.
                        await fileOps.SetLastWriteTimeAsync(fullName, entry.LastWriteTime.DateTime);

                        Interlocked.Add(ref this.bytesTransferred, entry.Length);
                    }

                    // Without DoNotClearTarget, anything in the target not produced or implied by
                    // this artifact is removed. Files are deleted before directories.
                    if (!this.DoNotClearTargetDirectory)
                    {
                        var delete = targetItemMap.Values
                            .Where(IsntRelatedToDeployment)
                            .ToArray();

                        string[] files = delete.OfType<SlimFileInfo>().Select(f => f.FullName).ToArray();
                        if (files.Length > 0)
                        {
                            if (this.VerboseLogging)
                                this.LogDebug($"Deleting {files.Length} files from {targetPath}...");
                            await fileOps.DeleteFilesAsync(files);
                        }

                        string[] directories = delete.OfType<SlimDirectoryInfo>().Select(f => f.FullName).ToArray();
                        if (directories.Length > 0)
                        {
                            if (this.VerboseLogging)
                                this.LogDebug($"Deleting {directories.Length} directories from {targetPath}...");
                            await fileOps.DeleteDirectoriesAsync(directories);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the summary text "Deploy X artifact from App (release R, build B) to Dir". Parts
        /// with empty configuration values are omitted.
        /// </summary>
        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            var description = new RichDescription(
                "Deploy ",
                new Hilite(config[nameof(this.ArtifactName)])," artifact"
            );

            var applicationName = config[nameof(this.ApplicationName)];
            var releaseNumber = config[nameof(this.ReleaseNumber)];
            var buildNumber = config[nameof(this.BuildNumber)];

            if (!string.IsNullOrEmpty(applicationName))
            {
                description.AppendContent(" from ", new Hilite(applicationName));
            }
            
            if (!string.IsNullOrEmpty(releaseNumber))
            {
                description.AppendContent(" (release ", new Hilite(releaseNumber));
                if (!string.IsNullOrEmpty(buildNumber))
                    description.AppendContent(", build ", new Hilite(buildNumber));
                description.AppendContent(")");
            }
            else if (!string.IsNullOrEmpty(buildNumber))
            {
                description.AppendContent(" (build ", new Hilite(buildNumber));
            }

            return new ExtendedRichDescription(
                description,
                new RichDescription(
                    "to ",
                    new DirectoryHilite(config[nameof(this.TargetDirectory)])
                )
            );
        }

        /// <summary>
        /// Resolves application, then release, then build, each either given, inherited from
        /// context, or picked as latest/furthest. Every failure logs an error and returns null, and
        /// the caller then ends the operation without throwing.
        /// </summary>
        private Artifact? FindArtifact(IOperationExecutionContext context)
        {
            var applicationID = 0;
            var releaseNumber = (string?)null;
            var buildID = 0;
            var bmContext = (IBuildMasterContext)context;

            if (string.IsNullOrEmpty(this.ArtifactName))
            {
                this.LogError("Artifact name is missing.");
                return null;
            }

            bool inheritApplication = false;
            if (!string.IsNullOrEmpty(this.ApplicationName))
            {
                var application = ApplicationCache.GetApplication(this.ApplicationName!);
                if (application == null)
                {
                    this.LogError("Source application (" + this.ApplicationName + ") was not found.");
                    return null;
                }

                this.LogDebug($"Source application is \"{application.Application_Name}\" (ID={application.Application_Id}).");
                applicationID = application.Application_Id;
            }
            else
            {
                // With no application name, the context must supply an application ID; the cast
                // throws if it is null.
                applicationID = (int)bmContext.ApplicationId!;

                this.LogDebug($"Inheriting source application (ID={applicationID}) from context.");
                inheritApplication = true;
            }

            // getVersion stays true only when both application and release are inherited from
            // context. Only then is an empty build number taken from the context build.
            bool getVersion = true;
            if (inheritApplication && string.IsNullOrEmpty(this.ReleaseNumber))
            {
                var release = DB.Releases_GetReleaseSlimById(bmContext.ReleaseId);
                releaseNumber = release?.Release_Number ?? this.ReleaseNumber;
                this.LogDebug("Inheriting source release number from context.");
            }
            else if (string.IsNullOrEmpty(this.ReleaseNumber)
                || string.Equals(this.ReleaseNumber, "latest", StringComparison.OrdinalIgnoreCase))
            {
                getVersion = false;

                // "latest" or empty release picks the highest Release_Sequence that is not
                // Cancelled.
                var release = DB.Releases_GetReleasesSlim(applicationID, null, null)
                    .OrderByDescending(r => r.Release_Sequence)
                    .FirstOrDefault(r => r.ReleaseStatus_Name != "Cancelled");

                if (release == null)
                {
                    this.LogError($"Source application (ID={applicationID}) has no active or deployed releases.");
                    return null;
                }

                this.LogDebug("Release number is \"" + release.Release_Number + "\".");
                releaseNumber = release.Release_Number;
            }
            else
            {
                getVersion = false;

                var release = DB.Releases_GetReleaseSlim(applicationID, this.ReleaseNumber);
                if (release == null)
                {
                    this.LogError($"Source application (ID={applicationID}) has no \"{this.ReleaseNumber}\" release.");
                    return null;
                }
                this.LogDebug("Release number is \"" + release.Release_Number + "\".");
                releaseNumber = release.Release_Number;
            }

            if (getVersion)
            {
                // latest/furthest is applied to the inherited release but still warned about,
                // since no release or application was named explicitly.
                if (string.Equals(this.BuildNumber, "latest", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(this.BuildNumber, "furthest", StringComparison.OrdinalIgnoreCase))
                {
                    this.LogWarning("Build number is " + this.BuildNumber + ", but no release number or application name is specified.");
                }
            }

            var sourceBuild = default(string);

            if (getVersion && string.IsNullOrEmpty(this.BuildNumber))
            {
                var build = DB.Builds_GetBuildById(bmContext.BuildId);
                sourceBuild = build.Build_Number;
                buildID = build.Build_Id;

                this.LogDebug("Inheriting source build number (" + sourceBuild + ") from context.");
            }
            else if (string.IsNullOrEmpty(this.BuildNumber)
                || string.Equals(this.BuildNumber, "latest", StringComparison.OrdinalIgnoreCase))
            {
                // Both latest and furthest read the extended release record, and an empty build
                // number there means no usable build. The matching ID is then assumed to be
                // present.
                var release = DB.Releases_GetRelease(applicationID, releaseNumber).Releases_Extended.First();
                if (string.IsNullOrEmpty(release.Latest_Build_Number))
                {
                    this.LogError("Source release has no active or deployed builds.");
                    return null;
                }

                sourceBuild = release.Latest_Build_Number;
                buildID = release.Latest_Build_Id!.Value;
            }
            else if (string.Equals(this.BuildNumber, "furthest", StringComparison.OrdinalIgnoreCase))
            {
                var release = DB.Releases_GetRelease(applicationID, releaseNumber).Releases_Extended.First();
                if (string.IsNullOrEmpty(release.Furthest_Build_Number))
                {
                    this.LogError("Source release has no active or deployed builds.");
                    return null;
                }

                sourceBuild = release.Furthest_Build_Number;
                buildID = release.Furthest_Build_Id!.Value;
            }
            else
            {
                // An empty release number is passed as null so the build lookup is not limited to
                // an empty release. Rejected builds are treated as not found.
                var build = DB.Builds_GetBuild(applicationID, AH.NullIf(releaseNumber, string.Empty), this.BuildNumber);
                if (build == null || build.BuildStatus_Name == "Rejected")
                {
                    this.LogError("Source release has no active or deployed \"" + this.BuildNumber + "\" build.");
                    return null;
                }

                sourceBuild = build.Build_Number;
                buildID = build.Build_Id!;
            }

            var artifact = Artifact.GetArtifact(buildID, this.ArtifactName);
            if (artifact == null)
            {
                this.LogError("Could not find artifact \"" + this.ArtifactName + "\".");
                return null;
            }

            this.LogDebug($"Artifact \"{artifact.Name}\" found (ApplicationId={applicationID}, ReleaseNumber={releaseNumber}, BuildNumber={sourceBuild}).");

            return artifact;
        }

        /// <summary>
        /// Rejects entries that would escape the target: rooted paths with either slash,
        /// drive-letter paths such as "C:x", and any ".." segment. Rejected entries are logged and
        /// skipped, not fatal.
        /// </summary>
        private static bool IsRelativeEntryPath(string entryName)
        {
            if (entryName.StartsWith('/') || entryName.StartsWith('\\'))
                return false;
            if (entryName.Length >= 2 && entryName[1] == ':' && char.IsLetter(entryName[0]))
                return false;
            return !entryName.Split('/', '\\').Any(s => s == "..");
        }

        private static IEnumerable<string> GetFullPathWithParentPaths(string rootPath, string fullPath)
        {
            string? path = fullPath;
            // Stops at the root or when GetDirectoryName runs out; the root itself is never
            // yielded, so it is never treated as deletable or as part of the deployment. Example:
            // root "/t", path "/t/a/b.txt" yields "/t/a/b.txt" then "/t/a".
            while (path != null && !string.Equals(rootPath, path, StringComparison.OrdinalIgnoreCase))
            {
                yield return path;
                path = PathEx.GetDirectoryName(path);
            }
        }
    }
}
