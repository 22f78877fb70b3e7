using System.IO.Compression;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster.Artifacts;

/// <summary>
/// A build's artifact: a zip file under <see cref="BuildMasterConfig.Artifacts.BasePath"/>, at the
/// path its BuildArtifacts row records.
/// </summary>
public sealed class Artifact
{
    public Artifact(BuildArtifacts_Extended row)
    {
        this.BuildId = row.Build_Id;
        this.Name = row.Artifact_Name;
        this.RelativePath = row.Artifact_Path;
        this.CreatedDate = row.Created_Date;
        this.ApplicationId = row.Application_Id;
        this.ApplicationName = row.Application_Name;
        this.ReleaseNumber = row.Release_Number;
        this.BuildNumber = row.Build_Number;
        this.DeployableName = row.Deployable_Name;
    }

    public int BuildId { get; }
    public string Name { get; }
    public string RelativePath { get; }
    public DateTime? CreatedDate { get; }
    public DateTime? Created => this.CreatedDate;
    public int? ApplicationId { get; }
    public string ApplicationName { get; }
    public string ReleaseNumber { get; }
    public string BuildNumber { get; }
    public string DeployableName { get; }
    public string FullPath => Path.Combine(BuildMasterConfig.Artifacts.BasePath, this.RelativePath.Replace('\\', Path.DirectorySeparatorChar));
    public bool FileExists => File.Exists(this.FullPath);

    /// <summary>The artifact of the build with that name, or null.</summary>
    public static Artifact? GetArtifact(int buildId, string artifactName)
    {
        var row = DB.Artifacts_GetArtifactByBuildId(buildId, artifactName);
        return row == null ? null : new Artifact(row);
    }
    public static async Task<Artifact?> GetArtifactAsync(int buildId, string artifactName)
    {
        var row = await DB.Artifacts_GetArtifactByBuildIdAsync(buildId, artifactName).ConfigureAwait(false);
        return row == null ? null : new Artifact(row);
    }

    /// <summary>
    /// Records the artifact for the context's build and returns the stream its zip file is written
    /// to. An artifact of that name that already exists is replaced only when
    /// <paramref name="overwrite"/> is set.
    /// </summary>
    public static async Task<Stream> CreateArtifactAsync(IBuildMasterContext context, string artifactName, long length, bool overwrite)
    {
        if (context?.BuildId is not int buildId)
            throw new ArgumentException("An artifact can only be created in the context of a build.", nameof(context));
        if (string.IsNullOrWhiteSpace(artifactName) || artifactName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new ArgumentException("Invalid artifact name: " + artifactName, nameof(artifactName));

        var existing = await GetArtifactAsync(buildId, artifactName).ConfigureAwait(false);
        if (existing != null && !overwrite)
            throw new InvalidOperationException($"Artifact \"{artifactName}\" already exists for this build.");

        var relativePath = Path.Combine("A" + context.ApplicationId, "B" + buildId, artifactName + ".zip");
        var fullPath = Path.Combine(BuildMasterConfig.Artifacts.BasePath, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        var stream = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
        if (length > 0)
            stream.SetLength(length);

        await DB.Artifacts_CreateOrReplaceArtifactAsync(buildId, artifactName, context.ExecutionId, relativePath).ConfigureAwait(false);
        return stream;
    }

    public Task<bool> FileExistsAsync(CancellationToken cancellationToken = default) => Task.FromResult(this.FileExists);
    public Task<Stream> OpenAsync(CancellationToken cancellationToken = default) => Task.FromResult<Stream>(new FileStream(this.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true));
    public async Task<ZipArchive> OpenZipAsync(CancellationToken cancellationToken = default) => new ZipArchive(await this.OpenAsync(cancellationToken).ConfigureAwait(false), ZipArchiveMode.Read);
    /// <summary>Removes the artifact's file and its row.</summary>
    public void Delete()
    {
        if (this.FileExists)
            File.Delete(this.FullPath);
        DB.AdminEdit_PurgeArtifact(this.BuildId, this.Name);
    }
}
