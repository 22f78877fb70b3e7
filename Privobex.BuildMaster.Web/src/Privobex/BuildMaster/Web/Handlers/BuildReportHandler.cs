using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.Handlers
{
    /// <summary>
    /// Serves a report a build's execution published: an HTML or plain text report as it is, a zipped
    /// HTML report as its zip file, or, for its preview, as the index.html page inside it. View rights
    /// are checked on the execution's own application.
    /// </summary>
    [CanonicalUrl("/builds/report")]
    internal sealed class BuildReportHandler : HttpTaskAsyncHandler
    {
        private const string IndexPageName = "index.html";

        /// <summary>A null application id becomes 0.</summary>
        public static string MakeUrl(int? applicationId, int executionId, int outputSequence)
            => $"/builds/report?applicationId={applicationId ?? 0}&executionId={executionId}&outputSequence={outputSequence}";
        public static string MakePreviewUrl(int? applicationId, int executionId, int outputSequence)
            => MakeUrl(applicationId, executionId, outputSequence) + "&preview=true";

        /// <summary>
        /// Whether the report can be shown in a frame: an HTML or text report always, a zipped HTML
        /// report when it holds an index.html page.
        /// </summary>
        public static bool HasPreview(int? applicationId, int executionId, int outputSequence)
        {
            var output = DB.BuildOutputs_GetOutput(executionId, outputSequence);
            if (output == null)
                return false;
            return output.OutputType_Code != BuildReportOutputTypes.ZippedHtml || ReadIndexPage(output.Output_Bytes) != null;
        }

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            var executionId = AH.ParseInt(context.Request.QueryString["executionId"]) ?? throw new HttpException(400, "executionId is required.");
            var outputSequence = AH.ParseInt(context.Request.QueryString["outputSequence"]) ?? throw new HttpException(400, "outputSequence is required.");

            var execution = await DB.Executions_GetExecutionAsync(executionId) ?? throw new HttpException(404, "Execution not found.");
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.ViewApplication, applicationId: execution.Application_Id);

            var output = await DB.BuildOutputs_GetOutputAsync(executionId, outputSequence) ?? throw new HttpException(404, "Report not found.");
            var bytes = output.Output_Bytes ?? [];

            if (output.OutputType_Code == BuildReportOutputTypes.ZippedHtml)
            {
                if (context.Request.QueryString["preview"] != "true")
                {
                    using var stream = new MemoryStream(bytes, false);
                    await context.Response.TransmitStreamAsync(stream, output.Output_Name + ".zip", "application/zip");
                    return;
                }

                bytes = ReadIndexPage(bytes) ?? throw new HttpException(404, "The report has no " + IndexPageName + " page.");
            }

            context.Response.ContentType = output.OutputType_Code == BuildReportOutputTypes.PlainText ? "text/plain" : "text/html";
            context.Response.Charset = "utf-8";
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        /// <summary>The index.html page of a zip (at its root, or else the first one found), or null.</summary>
        private static byte[] ReadIndexPage(byte[] zipBytes)
        {
            if (zipBytes == null || zipBytes.Length == 0)
                return null;
            try
            {
                using var zip = new ZipArchive(new MemoryStream(zipBytes, false), ZipArchiveMode.Read);
                var entry = zip.GetEntry(IndexPageName) ?? zip.Entries.FirstOrDefault(e => string.Equals(e.Name, IndexPageName, StringComparison.OrdinalIgnoreCase));
                if (entry == null)
                    return null;
                using var page = entry.Open();
                using var buffer = new MemoryStream();
                page.CopyTo(buffer);
                return buffer.ToArray();
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }
    }
}
