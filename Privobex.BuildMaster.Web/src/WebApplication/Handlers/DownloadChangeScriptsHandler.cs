/*
 * Serves every database change script of one application as a zip archive built in memory. The
 * application id is read from the request path and checked against the application cache and the
 * ManageStandardScripts privilege before any scripts are read. Each script becomes an entry named
 * release/script.sql, with invalid file-name characters replaced by hyphens. Hyphens are appended
 * to a name until it is unique. A header line with the script guid and id comes before the script
 * text. The finished buffer is rewound and sent as a download named after the application.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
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

namespace Privobex.BuildMaster.Web.WebApplication.Handlers
{
    [ApplicationCanonicalUrl("/change-scripts/download-all")]
    internal sealed class DownloadChangeScriptsHandler : SimpleAsyncHandler
    {
        /// <summary>
        /// Puts the id in the path segment that ProcessRequestAsync parses back, e.g. 12 gives
        /// "/applications/12/change-scripts/download-all".
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return "/applications/" + applicationId + "/change-scripts/download-all";
        }

        protected override async Task ProcessRequestAsync(HttpContext context)
        {
            // Captures the first segment after "/applications/" up to the next slash; a segment
            // such as "abc" still matches here but fails the integer parse below.
            var match = Regex.Match(context.Request.Url.AbsolutePath, @"/applications/([^/]+)/", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            if (!match.Success)
                throw new ArgumentException("Application ID not specified.");

            int applicationId;
            if (!int.TryParse(match.Groups[1].Value, out applicationId))
                throw new ArgumentException("Invalid application ID.");

            var application = ApplicationCache.GetApplication(applicationId);
            if (application == null)
                throw new ArgumentException("Invalid application ID.");

            // Runs before the change scripts are queried.
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ManageStandardScripts, applicationId: applicationId);

            // Perform a sanity check to make sure there's no invalid characters in the file path.
            var badChars = "[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]";

            var sqlScripts = await new Context(false).DatabaseChangeScripts_GetChangeScriptsAsync(Application_Id: applicationId);
            using (var buffer = new SlimMemoryStream())
            {
                // The final argument keeps the buffer open after the archive is disposed, because
                // disposing the archive finishes writing it while the buffer still has to be sent.
                using (var zipArchive = new ZipArchive(buffer, ZipArchiveMode.Create, true))
                {
                    // Case-insensitive, so "1.0/Init" followed by "1.0/init" yields "1.0/init-"
                    // for the second entry.
                    var usedNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var script in sqlScripts)
                    {
                        // The separator is added after replacement, so only this slash makes a
                        // folder; a slash inside the release number or script name becomes a
                        // hyphen.
                        var dirName = Regex.Replace(script.Release_Number, badChars, "-") + "/" + Regex.Replace(script.Script_Name, badChars, "-");
                        // The extension is stripped before the uniqueness loop so any suffix lands
                        // before it: two scripts named "a.sql" become "a.sql" and "a-.sql".
                        if (dirName.EndsWith(".sql", StringComparison.OrdinalIgnoreCase))
                            dirName = dirName.Substring(0, dirName.Length - 4);
                        while (!usedNames.Add(dirName))
                        {
                            dirName += "-";
                        }

                        dirName += ".sql";

                        var entry = zipArchive.CreateEntry(dirName);
                        // The stored modification date is read as UTC by pairing it with a zero
                        // offset.
                        entry.LastWriteTime = new DateTimeOffset(script.ModifiedOn_Date, TimeSpan.Zero);
                        using (var stream = entry.Open())
                        using (var writer = new StreamWriter(stream, PrivobexLib.UTF8Encoding))
                        {
                            // Header uses an explicit "\n" and is followed by one blank line; a
                            // null script text is written as empty.
                            writer.Write("--AH:ScriptId=" + script.Script_Guid + ";" + script.Script_Id + "\n");
                            writer.Write("\n");
                            writer.Write(script.Script_Text ?? string.Empty);
                        }
                    }
                }

                // Writing left the position at the end, so it is rewound before transmitting.
                buffer.Position = 0;

                // Same hyphen replacement as the entry names.
                var fileName = Regex.Replace(application.Application_Name, badChars, "-") + "-ChangeScripts.zip";
                await context.Response.TransmitStreamAsync(buffer, fileName, "application/zip");
            }
        }
    }
}
