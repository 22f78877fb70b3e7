/*
 * Streams one stored build artifact to the client. The query string, in the shape BuildUrl
 * produces, names the application, an optional release number, a build number and the artifact
 * name. The ViewApplication privilege is checked first. After that, the build and then the
 * artifact are looked up. Missing required arguments give 400, an unknown build or artifact gives
 * 404, and an artifact whose file no longer exists gives 410. The file is sent as application/zip
 * under the last part of its relative path.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [CanonicalUrl("/artifacts/download")]
    internal sealed class ArtifactDownloadHandler : HttpTaskAsyncHandler
    {
        /// <summary>
        /// Returns a URL that downloads a build artifact.
        /// </summary>
        /// <param name="applicationId">The application id.</param>
        /// <param name="releaseNumber">The release number, or null.</param>
        /// <param name="buildNumber">The build number.</param>
        /// <param name="artifactName">The name of the artifact to download.</param>
        /// <returns>The download handler url.</returns>
        public static string BuildUrl(int? applicationId, string releaseNumber, string buildNumber, string artifactName) 
            => $"/artifacts/download?applicationId={applicationId}&releaseNumber={Uri.EscapeDataString(releaseNumber ?? string.Empty)}&buildNumber={Uri.EscapeDataString(buildNumber)}&artifactName={Uri.EscapeDataString(artifactName)}";

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            // Parsed first so the privilege check below is scoped to this application.
            var applicationId = AH.ParseInt(context.Request.QueryString["applicationId"]);
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ViewApplication, applicationId: applicationId);

            // Not required; it may be absent or empty.
            var releaseNumber = context.Request.QueryString["releaseNumber"];

            var buildNumber = context.Request.QueryString["buildNumber"];
            if (string.IsNullOrEmpty(buildNumber))
                throw new HttpException(400, "buildNumber is required.");

            var artifactName = context.Request.QueryString["artifactName"];
            if (string.IsNullOrEmpty(artifactName))
                throw new HttpException(400, "artifactName is required.");

            // An empty release number becomes null, matching BuildUrl, which writes a null release
            // as "releaseNumber=".
            var buildInfo = await new Context(false).Builds_GetBuildAsync(applicationId, AH.NullIf(releaseNumber, string.Empty), buildNumber);
            if (buildInfo == null)
                throw new HttpException(404, "Build not found.");

            var artifact = await Artifact.GetArtifactAsync(buildInfo.Build_Id, artifactName);
            if (artifact == null)
                throw new HttpException(404, "Artifact not found.");
            // 410 separates an artifact that is still recorded but whose file is gone from one
            // never found, which gets 404.
            if (!artifact.FileExists)
                throw new HttpException(410, "Artifact file has been deleted.");

            // The source stream is disposed only after the transmit completes.
            using (var sourceStream = await artifact.OpenAsync())
                await context.Response.TransmitStreamAsync(sourceStream, PathEx.GetFileName(artifact.RelativePath), "application/zip");
        }
    }
}
