using System.IO.Compression;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data.TableTypes;
using Privobex.BuildMaster.Extensibility;
using Xunit;

namespace Privobex.BuildMaster.Data.Tests;

/// <summary>A build's artifact, written and read back as the operations and download pages do.</summary>
public sealed class ArtifactTests
{
    [Fact]
    public async Task ArtifactCreatedForABuildIsReadBackAndNotOverwrittenUnasked()
    {
        BuildMasterConfig.Artifacts.BasePath = Path.Combine(Path.GetTempPath(), "bm-artifacts-" + Guid.NewGuid().ToString("N"));
        var appId = DB.Applications_CreateApplication("artifacts-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Standard", null);
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
        var buildId = DB.Builds_CreateBuild<IDeploymentVariableEntry>(appId, releaseId, null, null, null, null, null);
        var context = new SimpleBuildMasterContext(applicationId: appId, releaseId: releaseId, buildId: buildId);

        using (var stream = await Artifact.CreateArtifactAsync(context, "site", 0, overwrite: false))
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
        using (var writer = new StreamWriter(zip.CreateEntry("index.html").Open()))
            writer.Write("<h1>hello</h1>");

        var artifact = await Artifact.GetArtifactAsync(buildId.Value, "site");
        Assert.True(artifact.FileExists);
        using (var zip = await artifact.OpenZipAsync())
        using (var reader = new StreamReader(zip.GetEntry("index.html").Open()))
            Assert.Equal("<h1>hello</h1>", reader.ReadToEnd());

        await Assert.ThrowsAsync<InvalidOperationException>(() => Artifact.CreateArtifactAsync(context, "site", 0, overwrite: false));
    }

    [Fact]
    public async Task ZipUploadedForABuildNumberIsTheBuildsArtifact()
    {
        BuildMasterConfig.Artifacts.BasePath = Path.Combine(Path.GetTempPath(), "bm-artifacts-" + Guid.NewGuid().ToString("N"));
        var appId = DB.Applications_CreateApplication("artifacts-" + Guid.NewGuid().ToString("N").Substring(0, 10));
        DB.Releases_CreateOrUpdateRelease(appId, "1.0", "Standard", null);
        var releaseId = DB.Releases_GetReleaseSlim(appId, "1.0").Release_Id;
        var buildId = DB.Builds_CreateBuild<IDeploymentVariableEntry>(appId, releaseId, null, null, null, null, null);
        var build = DB.Builds_GetBuildById(buildId);

        ArtifactBuilder.ImportZip(new ArtifactIdentifier(appId.Value, "1.0", build.Build_Number, null, "upload"), new MemoryStream([1, 2, 3]));

        var artifact = await Artifact.GetArtifactAsync(buildId.Value, "upload");
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(artifact.FullPath));
        Assert.Throws<InvalidOperationException>(() => ArtifactBuilder.ImportZip(new ArtifactIdentifier(appId.Value, "1.0", "999", null, "upload"), new MemoryStream()));
    }
}
