using Privobex.BuildMaster.Data;

namespace Privobex.BuildMaster.Artifacts;

/// <summary>
/// Stores a zip file as a build's artifact, where <see cref="Artifact"/> reads it.
/// </summary>
public static class ArtifactBuilder
{
    /// <summary>
    /// Copies the zip file to the artifact's path and records it for the build, replacing an
    /// artifact of the same name.
    /// </summary>
    public static void ImportZip(ArtifactIdentifier artifact, Stream zipFile)
    {
        if (artifact == null)
            throw new ArgumentNullException(nameof(artifact));
        if (zipFile == null)
            throw new ArgumentNullException(nameof(zipFile));
        if (string.IsNullOrWhiteSpace(artifact.ArtifactName) || artifact.ArtifactName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            throw new ArgumentException("Invalid artifact name: " + artifact.ArtifactName, nameof(artifact));

        var build = DB.Context.Default.Builds_GetBuild(artifact.ApplicationId, artifact.ReleaseNumber, artifact.BuildNumber)
            ?? throw new InvalidOperationException($"Build {artifact.BuildNumber} of release {artifact.ReleaseNumber} was not found.");

        var relativePath = Path.Combine("A" + artifact.ApplicationId, "B" + build.Build_Id, artifact.ArtifactName + ".zip");
        var fullPath = Path.Combine(BuildMasterConfig.Artifacts.BasePath, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        using (var file = new FileStream(fullPath, FileMode.Create, FileAccess.Write, FileShare.None))
            zipFile.CopyTo(file);

        DB.Artifacts_CreateOrReplaceArtifact(build.Build_Id, artifact.ArtifactName, null, relativePath);
    }
}
