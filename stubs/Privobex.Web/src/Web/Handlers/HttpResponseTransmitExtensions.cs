// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.IO;
using System.Web;

namespace Privobex.Web.Handlers
{
    public static class HttpResponseTransmitExtensions
    {
        /// <summary>Sends the stream (from its current position) as a download named <paramref name="fileName"/>.</summary>
        public static async Task TransmitStreamAsync(this HttpResponse response, Stream stream, string fileName, string contentType = "application/octet-stream")
        {
            response.BufferOutput = false;
            response.ContentType = contentType;
            response.AddHeader("Content-Disposition", "attachment; filename=\"" + fileName.Replace("\"", "") + "\"");
            await stream.CopyToAsync(response.OutputStream).ConfigureAwait(false);
            response.OutputStream.Flush();
        }
    }
}
