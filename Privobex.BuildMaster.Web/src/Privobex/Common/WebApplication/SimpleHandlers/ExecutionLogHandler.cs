/*
 * Sends the log of one execution as text, as a file download when download=true, and gzipped when
 * the client supports it. The execution is looked up and the viewer's right to see it is checked
 * before anything is written. Entries are then filtered by a minimum level and written one per
 * line, each with a level prefix and a timestamp. BuildUrl produces the query string this handler
 * reads.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Web.Security;
using Privobex.Common.WebApplication.SimpleHandlers.Api;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Web;
using Privobex.Web.PageFree;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Tables;

namespace Privobex.Common.WebApplication.SimpleHandlers
{
    [CanonicalUrl("/executions/logs")]
    internal sealed class ExecutionLogHandler : SharedApiHandler
    {
        public static string BuildUrl(int executionId, MessageLevel level = MessageLevel.Debug, bool download = false)
        {
            // For example, BuildUrl(42, download: true) gives executionId=42, the numeric Debug
            // level and download=True. A bool formats as True, which the handler's
            // case-insensitive check for "true" accepts.
            return $"/executions/logs?executionId={executionId}&level={(int)level}&download={download}";
        }

        protected override async Task ProcessRequestInternalAsync(HttpContext context)
        {
            using (var dbContext = new Context())
            {
                int? executionId = AH.ParseInt(context.Request.QueryString["executionId"]);

                var execution = await dbContext.Executions_GetExecutionAsync(executionId);
                if (execution == null)
                    throw new HandlerException(400, "The specified executionId is invalid.");

                // Runs before any output is written, so a user who fails this check gets nothing
                // from the log.
                WebUserContext.ValidatePrivileges(SecuredTask.ExecutionsView, null, execution.Application_Id, execution.Environment_Id);

                int minimumLevel = AH.ParseInt(context.Request.QueryString["level"]) ?? (int)MessageLevel.Debug;

                if (string.Equals(context.Request.QueryString["download"], "true", System.StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.AppendHeader("Content-Disposition", $"attachment; filename=\"exec-log-{execution.Execution_Id}.txt\"");
                }
                else
                {
                    context.Response.ContentType = "text/plain";
                }

                bool showPrivileged = WebUserContext.CanPerformTask(SecuredTask.ExecutionsViewSensitive, null, execution.Application_Id, execution.Environment_Id);

                // Sensitive entries are requested only when the user holds the sensitive-view
                // privilege and the requested level is at most 0. The level filter itself runs
                // lazily in memory while WriteEntries enumerates, so the database context must
                // still be open at that point.
                var entries = dbContext.Executions_GetLogEntries(execution.Execution_Id, null, null, (YNIndicator)(showPrivileged && minimumLevel <= 0))
                    .Where(e => e.LogEntry_Level >= minimumLevel);

                if (context.CompressionSupported())
                {
                    using (var compressed = new MemoryStream())
                    {
                        // The GZipStream must be disposed before compressed.Length is read, so
                        // that the footer is counted in Content-Length; the whole compressed log
                        // is held in memory to learn that length.
                        using (var gzipStream = new GZipStream(compressed, CompressionMode.Compress, true))
                        {
                            WriteEntries(gzipStream, entries);
                        }

                        context.Response.AppendHeader("Content-Encoding", "gzip");
                        context.Response.AppendHeader("Content-Length", compressed.Length.ToString());
                        context.Response.BufferOutput = false;

                        compressed.Position = 0;

                        await compressed.CopyToAsync(context.Response.OutputStream);
                    }
                }
                else
                {
                    WriteEntries(context.Response.OutputStream, entries);
                }

                context.Response.Flush();
            }
        }

        private static void WriteEntries(Stream output, IEnumerable<ScopedExecutionLogEntries> entries)
        {
            // leaveOpen true keeps the target stream open, because the caller owns it and, for
            // gzip, disposes it itself.
            using (var writer = new StreamWriter(output, PrivobexLib.UTF8Encoding, 65536, true))
            {
                foreach (var e in entries)
                {
                    WriteEntry(writer, e);
                }
                writer.Flush();
            }
        }

        private static void WriteEntry(TextWriter writer, ScopedExecutionLogEntries entry)
        {
            // The thresholds are inclusive and checked lowest first, so a level above Error gets
            // no prefix and the timestamp starts the line.
            if (entry.LogEntry_Level <= (int)MessageLevel.Debug)
                writer.Write("DEBUG: ");
            else if (entry.LogEntry_Level <= (int)MessageLevel.Information)
                writer.Write("INFO : ");
            else if (entry.LogEntry_Level <= (int)MessageLevel.Warning)
                writer.Write("WARN : ");
            else if (entry.LogEntry_Level <= (int)MessageLevel.Error)
                writer.Write("ERROR: ");

            // The "u" pattern prints the stored value as a sortable date and time ending in Z,
            // without converting it to UTC.
            writer.Write(entry.LogEntry_Date.ToString("u"));
            writer.Write(" - ");
            // Entry text is stored as bytes and is decoded with the same encoding the writer uses.
            writer.WriteLine(PrivobexLib.UTF8Encoding.GetString(entry.LogEntry_Text));
        }
    }
}
