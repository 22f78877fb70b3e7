/*
 * Exports an application's change scripts as a zip archive, optionally narrowed to one deployable
 * given in the query string. The application id comes from the request path and is checked against
 * the cache and the ManageStandardScripts privilege. Scripts are sorted by numeric release number,
 * then by name. Each script is placed in a folder named by its zero-padded release number and
 * release name. Invalid file-name characters become underscores, but slashes in script names are
 * kept so they form subfolders. Each entry starts with a header line holding the script guid and
 * id, followed directly by the script text.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.IO;
using Privobex.Security;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers
{
    [ApplicationCanonicalUrl("/change-scripts/export")]
    internal sealed class ExportChangeScriptsHandler : SimpleAsyncHandler
    {
        public static string BuildUrl(int applicationId)
        {
            return "/applications/" + applicationId + "/change-scripts/export";
        }

        protected override async Task ProcessRequestAsync(HttpContext context)
        {
            // Make sure the user has access to this application.
            var match = Regex.Match(context.Request.Url.AbsolutePath, @"/applications/([^/]+)/", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (!match.Success)
                throw new ArgumentException("Application ID not specified.");

            int applicationId;
            if (!int.TryParse(match.Groups[1].Value, out applicationId))
                throw new ArgumentException("Invalid application ID.");

            var application = ApplicationCache.GetApplication(applicationId);
            if (application == null)
                throw new ArgumentException("Invalid application ID.");

            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageStandardScripts, applicationId: applicationId);
            // Null when the argument is absent or unparsable, which disables the filter below.
            var deployableId = AH.ParseInt(context.Request.QueryString["deployableId"]);

            // With a deployable id, only scripts whose Deployable_Id equals it are kept; ordering
            // then groups them by release and sorts names within each release.
            var sqlScripts = (await new Context(false).DatabaseChangeScripts_GetChangeScriptsAsync(Application_Id: applicationId))
                .Where(s => deployableId == null || s.Deployable_Id == deployableId)
                .OrderBy(s => s.Numeric_Release_Number)
                .ThenBy(s => s.Script_Name);

            using (var buffer = new SlimMemoryStream())
            {
                using (var zipArchive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    foreach (var script in sqlScripts)
                    {
                        // Release 7 named "1/2" with script "sub/a" gives "0007. 1_2/sub/a.sql":
                        // the release name loses its slash, but the script path keeps it.
                        var dirName = $"{script.Numeric_Release_Number:D4}. {Escape(script.Release_Name)}/{EscapePath(script.Script_Name)}";
                        // Checked case-insensitively, so "A.SQL" is left as it is rather than
                        // becoming "A.SQL.sql".
                        if (!dirName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                            dirName += ".sql";

                        var entry = zipArchive.CreateEntry(dirName);
                        // The stored date is converted to the server's local time before stamping
                        // the entry.
                        entry.LastWriteTime = script.ModifiedOn_Date.ToLocalTime();
                        using (var stream = entry.Open())
                        using (var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
                        {
                            // WriteLine ends the header with the writer's newline; no blank line
                            // separates it from the text.
                            writer.WriteLine($"--AH:ScriptId={script.Script_Guid};{script.Script_Id}");
                            writer.Write(script.Script_Text);
                        }
                    }
                }

                // Rewound because writing left the position at the end of the archive.
                buffer.Position = 0;

                // No content type argument is passed here.
                await context.Response.TransmitStreamAsync(buffer, Escape(application.Application_Name) + "-ChangeScripts.zip");
            }
        }

        /// <summary>
        /// Replaces every invalid file-name character, including slashes, with an underscore, so
        /// the result is always a single path segment.
        /// </summary>
        private static string Escape(string fileName)
        {
            return Regex.Replace(fileName, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", "_");
        }

        /// <summary>
        /// Removes "/" from the invalid set so slashes survive as zip folder separators, while
        /// other invalid characters are still replaced with underscores.
        /// </summary>
        private static string EscapePath(string fileName)
        {
            return Regex.Replace(fileName, "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars()).Replace("/", string.Empty)) + "]", "_");
        }
    }
}
