/*
 * Returns one level of an artifact's zip contents as JSON for a tree view. A POST form names the
 * build and the artifact. After the caller's ViewBuilds permission for the application is checked,
 * the build, the artifact record and the file on disk are resolved in turn, and each throws if
 * missing. The zip's directory tree is read and narrowed to the requested path, and its immediate
 * subdirectories and files are written as objects with name, path, isDir and type.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Files;
using Privobex.BuildMaster.Web.Security;
using Privobex.IO;
using Privobex.Security;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [CanonicalUrl("/_h/artifact-file-tree")]
    internal sealed class ArtifactFileTreeHandler : SimpleHandler
    {
        protected override string ResponseContentType => "application/json";

        protected override void ProcessRequest(HttpContext context)
        {
            var path = context.Request.Form["path"];
            var applicationId = context.Request.Form["applicationId"].ParseInt();
            var releaseNumber = context.Request.Form["releaseNumber"];
            var buildNumber = context.Request.Form["buildNumber"];
            var artifactName = context.Request.Form["artifactName"];

            // Only the build number and artifact name are required; an empty or missing path means
            // the zip root, and the release number may be blank.
            if (new string[] { buildNumber, artifactName }.Any(s => string.IsNullOrEmpty(s)))
                throw new InvalidOperationException("Invalid arguments supplied for artifact search.");

            const BuildMasterSecuredTask RequriedPermission = BuildMasterSecuredTask.ViewBuilds;
            if (!WebUserContext.CanPerformTask(RequriedPermission, applicationId: applicationId))
                throw new System.Security.SecurityException("User is not authorized to view artifact.");

            // NullIf turns a blank release number into null before the build lookup.
            var buildInfo = DB.Builds_GetBuildSlim(applicationId, releaseNumber.NullIf(string.Empty), buildNumber);
            if (buildInfo == null)
                throw new HttpException(404, "Build not found.");

            var artifact = Artifact.GetArtifact(buildInfo.Build_Id, artifactName);
            if (artifact == null)
                throw new InvalidOperationException("Artifact not found.");

            var artifactFullPath = artifact.FullPath;
            if (!FileEx.Exists(artifactFullPath))
                throw new System.IO.FileNotFoundException("Artifact could not be found on disk.");

            DirectoryEntryInfo baseDirInfo = Privobex.BuildMaster.Util.Files.GetZipEntryInfo(artifactFullPath);
            if (!string.IsNullOrEmpty(path))
                baseDirInfo = GetDescendantDirectory(baseDirInfo, path);

            var directories =
                from DirectoryEntryInfo subDir in baseDirInfo.SubDirectories
                select new { name = subDir.Name, path = subDir.Path, isDir = true, type = "default" };
            var files =
                from FileEntryInfo file in baseDirInfo.Files
                select new { name = file.Name, path = file.Path, isDir = false, type = "file" };

            // Directories come before files in the output array; type is "default" for directories
            // and "file" for files.
            var data = directories.Concat(files);
            var serializer = JsonSerializer.CreateDefault();
            serializer.Serialize(context.Response.Output, data);
        }

        /// <summary>
        /// Searches depth-first from entryInfo for the directory whose Path equals path exactly,
        /// descending only into subdirectories whose Path is a prefix of path. It returns null when
        /// no branch matches, and every sibling sharing that prefix is tried before giving up.
        /// </summary>
        private static DirectoryEntryInfo GetDescendantDirectory(DirectoryEntryInfo entryInfo, string path)
        {
            if (entryInfo.Path == path)
                return entryInfo;

            foreach (DirectoryEntryInfo subDir in entryInfo.SubDirectories)
            {
                if (path.StartsWith(subDir.Path))
                {
                    var matchedEntryInfo = GetDescendantDirectory(subDir, path);
                    if (matchedEntryInfo != null)
                        return matchedEntryInfo;
                }
            }

            return null;
        }
    }
}
