/*
 * Returns an execution's log as text. It loads the execution named in the query string, checks the
 * view privilege against the execution's application and environment, filters entries by a minimum
 * level, and writes each entry as a line of the form "LEVEL: date - text". When the client accepts
 * compression, the output is gzipped into memory first so that a Content-Length can be sent.
 * BuildUrl builds the query string that ProcessRequestAsync parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    [CanonicalUrl("/executions/logs")]
    internal sealed class ExecutionLogHandler : HttpTaskAsyncHandler
    {
        /// <summary>
        /// The level is written as its integer, and the bool is written as "True" or "False". The
        /// handler compares download case-insensitively with "true", so the value round-trips, for
        /// example BuildUrl(42, download: true) gives
        /// "...executionId=42&amp;level=...&amp;download=True".
        /// </summary>
        public static string BuildUrl(int executionId, MessageLevel level = MessageLevel.Debug, bool download = false)
        {
            return $"/executions/logs?executionId={executionId}&level={(int)level}&download={download}";
        }

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            Executions_Extended execution;
            bool canManageLog;
            IEnumerable<ScopedExecutionLogEntries> entries;

            using (var db = new Context())
            {
                execution = await db.Executions_GetExecutionAsync(context.Request.QueryString["executionId"].ParseInt());
                // A null result for the requested id becomes 400 before any privilege check or
                // output.
                if (execution == null)
                    throw new HttpException(400, "The specified executionId is invalid.");

                // Runs before any header or body is written, so a denied user gets nothing of the
                // log.
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.Executions_View, applicationId: execution.Application_Id, environmentId: execution.Environment_Id);

                // A missing or unparseable level becomes 0, so only entries with level 0 or above
                // pass the filter.
                int minimumLevel = context.Request.QueryString["level"].ParseInt().GetValueOrDefault();

                // Only the value "true", in any letter case, makes the response an attachment; any
                // other value or no value gives inline text/plain.
                if (string.Equals(context.Request.QueryString["download"], "true", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.ContentType = "application/octet-stream";
                    context.Response.AppendHeader("Content-Disposition", $"attachment; filename=\"exec-log-{execution.Execution_Id}.txt\"");
                }
                else
                {
                    context.Response.ContentType = "text/plain";
                }

                // The fourth argument to the log query is true only when the user may manage the
                // log and no minimum level above 0 was asked for.
                canManageLog = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Executions_ManageLog, applicationId: execution.Application_Id, environmentId: execution.Environment_Id);
                // The Where is deferred, so its filter runs while WriteEntries enumerates, which
                // still happens inside the using block that owns db.
                entries = db.Executions_GetLogEntries(execution.Execution_Id, null, null, canManageLog && minimumLevel <= 0)
                    .Where(e => ((int)e.LogEntry_Level) >= minimumLevel);

                // The compressed bytes are built completely in memory so that their length is
                // known before the body is sent.
                if (context.CompressionSupported())
                {
                    using (var compressedStream = new MemoryStream())
                    {
                        // leaveOpen is true, so disposing the GZipStream at the end of this block
                        // writes the gzip trailer without closing compressedStream, whose Length
                        // is read next.
                        using (var compressor = new GZipStream(compressedStream, CompressionMode.Compress, true))
                        {
                            WriteEntries(compressor, entries);
                        }

                        context.Response.AppendHeader("Content-Encoding", "gzip");
                        context.Response.AppendHeader("Content-Length", compressedStream.Length.ToString());
                        // We're going to flush manually.
                        context.Response.BufferOutput = false;

                        // Rewinds to the start, since writing left the position at the end.
                        compressedStream.Position = 0;
                        await compressedStream.CopyToAsync(context.Response.OutputStream);
                    }
                }
                else
                {
                    // Without compression the text goes straight to the response, and no
                    // Content-Length is set.
                    WriteEntries(context.Response.OutputStream, entries);
                }

                context.Response.Flush();
            }
        }

        private static void WriteEntries(Stream output, IEnumerable<ScopedExecutionLogEntries> entries)
        {
            // leaveOpen is true, so disposing the writer does not close the gzip stream or the
            // response stream. The buffer is 64 KB.
            using (var writer = new StreamWriter(output, Privobex.PrivobexLib.UTF8Encoding, 64 * 1024, true))
            {
                foreach (var entry in entries)
                    WriteEntry(writer, entry);

                writer.Flush();
            }
        }

        /// <summary>
        /// A level above Error matches no branch and its line gets no prefix.
        /// </summary>
        private static void WriteEntry(TextWriter writer, ScopedExecutionLogEntries entry)
        {
            // length is 7 for alignment
            if ((int)entry.LogEntry_Level <= (int)MessageLevel.Debug)
                writer.Write("DEBUG: ");
            else if ((int)entry.LogEntry_Level <= (int)MessageLevel.Information)
                writer.Write("INFO : ");
            else if ((int)entry.LogEntry_Level <= (int)MessageLevel.Warning)
                writer.Write("WARN : ");
            else if ((int)entry.LogEntry_Level <= (int)MessageLevel.Error)
                writer.Write("ERROR: ");

            // The "u" pattern gives "yyyy-MM-dd HH:mm:ssZ" and does not itself convert the value
            // to UTC.
            writer.Write(entry.LogEntry_Date.ToString("u"));
            writer.Write(" - ");
            // The entry text is stored as bytes and is decoded as UTF-8 before it is written.
            writer.WriteLine(Privobex.PrivobexLib.UTF8Encoding.GetString((byte[])entry.LogEntry_Text));
        }
    }
}
