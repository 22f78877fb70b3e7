/*
 * Provides the shared plumbing for the API HTTP handlers. ApiHandlerBase runs a derived handler
 * and turns any HandlerException into a plain-text reply with its status code; any other exception
 * becomes a 500 and is logged. ApiKeySecuredHandler first finds the API key in the header, JSON
 * body, query string or form. It then gives the derived handler a LoggedResponseStream that keeps
 * a copy of every byte written. Afterwards it records the request body, the response copy, the key
 * and the status in the API access log, compressing the reply with gzip when allowed.
 * ApiKeyValidator holds the checks a handler calls to accept or reject a key.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.ApiKeys;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.Api
{
    internal abstract class ApiHandlerBase : HttpTaskAsyncHandler
    {
        protected abstract Task ProcessRequestInternalAsync(HttpContext context);

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            try
            {
                // Derived handlers report client errors by throwing HandlerException; this wrapper
                // turns that into the reply.
                await ProcessRequestInternalAsync(context);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Rethrowing here keeps the thread aborts raised by Response.End or Redirect out
                // of the general catch below, which would otherwise turn them into a logged 500.
                throw;
            }
            catch (HandlerException ex)
            {
                // Expected failures are answered with their own status code and are not written to
                // the error log.
                WriteError(context, ex.StatusCode, ex.Message);
            }
            catch (Exception ex)
            {
                WriteError(context, 500, ex.Message);
                // The client sees only the message, while the log receives the full exception text
                // with its stack trace.
                Logger.Log(MessageLevel.Error, "Unhandled exception processing " + context.Request.RawUrl, null, ex.ToString());
            }
        }

        protected static void EnsureMethod(HttpContext context, string method)
        {
            // The comparison is exact and case-sensitive, so a request with method "post" does not
            // match "POST" and gets a 405.
            if (context.Request.HttpMethod != method) throw new HandlerException(HttpStatusCode.MethodNotAllowed, $"Only {method} is supported for this URL.");
        }
        protected static void EnsureMethod(HttpContext context, string method1, string method2)
        {
            if (context.Request.HttpMethod != method1 && context.Request.HttpMethod != method2)
            {
                throw new HandlerException(HttpStatusCode.MethodNotAllowed, $"Only {method1} or {method2} is supported for this URL.");
            }
        }
        protected static void EnsureMethod(HttpContext context, string method1, string method2, string method3)
        {
            if (context.Request.HttpMethod != method1 && context.Request.HttpMethod != method2 && context.Request.HttpMethod != method3)
            {
                throw new HandlerException(HttpStatusCode.MethodNotAllowed, $"Only {method1}, {method2}, or {method3} is supported for this URL.");
            }
        }
        protected static void WriteError(HttpContext context, int statusCode, string message)
        {
            // Clear drops any output and headers already buffered, so the reply holds only the
            // error text.
            context.Response.Clear();
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/plain";
            context.Response.Output.Write(message);
        }
    }
    /// <summary>
    /// Carries the HTTP status to send; the HttpStatusCode overload casts the enum, so
    /// MethodNotAllowed is stored as 405.
    /// </summary>
    internal sealed class HandlerException : Exception
    {
        public HandlerException(HttpStatusCode statusCode, string message) : this((int)statusCode, message)
        {
        }
        public HandlerException(int statusCode, string message) : base(message)
        {
            this.StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    internal abstract class ApiKeySecuredHandler : ApiHandlerBase
    {
        protected abstract Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey);

        protected sealed override async Task ProcessRequestInternalAsync(HttpContext context)
        {
            // The key is looked up before the try, so the catch below can log it. A failure inside
            // the lookup, such as a JSON body that is not an object, bypasses that catch and
            // reaches the base handler's 500 path.
            var apiKey = TryGetApiKey(context);

            try
            {
                // In the gzip path, the handler writes into the logging stream, which wraps the
                // GZipStream. The captured copy therefore holds the uncompressed bytes, while the
                // memory stream receives the compressed ones. The GZipStream is opened with
                // leaveOpen true, so disposing it leaves the memory stream readable.
                if (this.AllowGZip && context.CompressionSupported())
                {
                    using (var ms = new MemoryStream())
                    {
                        using (var gzs = new GZipStream(ms, CompressionMode.Compress, true))
                        using (var logStream = new LoggedResponseStream(gzs))
                        {
                            await ProcessRequestInternalAsync(context, logStream, apiKey);

                            // The status logged is whatever the derived handler set on the
                            // response.
                            if (!logStream.SkipLoggingResponse)
                                await LogApiAccess(context.Request, logStream.ToArray(), apiKey, context.Response.StatusCode);
                        }

                        // GZipStream must be disposed so the output is flushed and end markers written before we write it out
                        context.Response.AppendHeader("Content-Encoding", "gzip");
                        // The length is the compressed size; for example, a 10,000-byte reply that
                        // compresses to 2,000 bytes is sent with Content-Length 2000.
                        context.Response.AppendHeader("Content-Length", ms.Length.ToString());
                        // With buffering off, the copy below goes straight to the client.
                        context.Response.BufferOutput = false;
                        ms.Position = 0;
                        await ms.CopyToAsync(context.Response.OutputStream);
                        return;
                    }
                }

                // Without compression, the handler's writes go directly to the response while
                // being copied for the log.
                using (var logStream = new LoggedResponseStream(context.Response.OutputStream))
                {
                    await ProcessRequestInternalAsync(context, logStream, apiKey);
                    if (!logStream.SkipLoggingResponse)
                        await LogApiAccess(context.Request, logStream.ToArray(), apiKey, context.Response.StatusCode);
                }
            }
            catch (HandlerException ex)
            {
                // The error message takes the place of the response body in the log. The rethrow
                // lets ApiHandlerBase send the same message with the same status.
                await LogApiAccess(context.Request, PrivobexLib.UTF8Encoding.GetBytes(ex.Message), apiKey, ex.StatusCode);
                throw;
            }
        }

        /// <summary>
        /// Handlers opt into compression by overriding this; it applies only when the client also
        /// supports it.
        /// </summary>
        protected virtual bool AllowGZip => false;

        /// <summary>
        /// Lookup order is the X-ApiKey header, then an "API_Key" property in a JSON body, then the
        /// query string or form. In the query string or form, "key" is tried before "API_Key". The
        /// Content-Type must equal "application/json" exactly, so "application/json; charset=utf-8"
        /// falls through to the query/form lookup.
        /// </summary>
        private WrappedApiKey TryGetApiKey(HttpContext context)
        {
            string apiKey = null;
            // first, try header
            var headerKey = context.Request.Headers["X-ApiKey"];
            if (!string.IsNullOrEmpty(headerKey))
            {
                apiKey = headerKey;
            }
            else if (context.Request.ContentType == "application/json")
            {
                // Reading the JSON consumes the request body from its current position.
                var request = JObject.Load(new JsonTextReader(new StreamReader(context.Request.InputStream, context.Request.ContentEncoding)));

                foreach (var prop in request.Properties())
                {
                    if (string.Equals(prop.Name, "API_Key", StringComparison.OrdinalIgnoreCase))
                        apiKey = (string)(JToken)prop;
                }
            }
            else
            {
                apiKey = context.Request.QueryString["key"] ?? context.Request.Form["key"] ?? context.Request.QueryString["API_Key"] ?? context.Request.Form["API_Key"];
            }

            // A wrapper is returned even when no key text was found; its KeyText and Key are then
            // null.
            return new WrappedApiKey(apiKey);
        }

        /// <summary>
        /// KeyText is set whenever non-empty text is given. Key is set only when a stored key of
        /// that name exists, so an unknown name gives a KeyText but a null Key.
        /// </summary>
        protected sealed class WrappedApiKey
        {
            public WrappedApiKey(string text)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    this.KeyText = text;
                    var key = DB.ApiKeys_GetApiKeyByName(text);
                    if (key != null)
                        this.Key = (ApiKey)Persistence.DeserializeFromPersistedObjectXml(key.ApiKey_Configuration);
                }
            }

            public string KeyText { get; }
            public ApiKey Key { get; }
        }

        /// <summary>
        /// The final true passes leaveOpen, so disposing the reader does not close the request
        /// stream. The single-argument form also detects a byte order mark, while the form that
        /// takes an encoding does not.
        /// </summary>
        protected sealed class RequestInputStreamReader : StreamReader
        {
            public RequestInputStreamReader(Stream stream) : base(stream, PrivobexLib.UTF8Encoding, true, 1024, true)
            {
            }
            public RequestInputStreamReader(Stream stream, Encoding encoding) : base(stream, encoding, false, 1024, true)
            {
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && this.BaseStream != null)
                {
                    // Because of leaveOpen, the base disposal leaves the stream usable, so it can
                    // be rewound below.
                    base.Dispose(disposing);

                    // reset the input stream to the beginning so it can be used later (ie. logging it)
                    if (this.BaseStream.CanSeek)
                        this.BaseStream.Position = 0;
                }
            }
        }
        /// <summary>
        /// Sends writes to the inner stream and also to an in-memory copy, mirroring positioning
        /// and length changes on both. Disposing it frees only the copy; the inner stream belongs
        /// to the caller.
        /// </summary>
        protected sealed class LoggedResponseStream : Stream
        {
            private Stream inner;
            private SlimMemoryStream captured;

            public LoggedResponseStream(Stream inner)
            {
                if (inner == null) throw new ArgumentNullException(nameof(inner));
                this.inner = inner;
                this.captured = new SlimMemoryStream();
            }

            public bool SkipLoggingResponse { get; set; }

            public byte[] ToArray()
            {
                // Null is returned when logging is skipped, and that null is what LogApiAccess
                // stores as the response body.
                return this.SkipLoggingResponse ? null : this.captured.ToArray();
            }

            public override bool CanRead => this.inner.CanRead;
            public override bool CanSeek => this.inner.CanSeek;
            public override bool CanWrite => this.inner.CanWrite;
            public override long Length => this.inner.Length;
            public override long Position
            {
                get => this.inner.Position;
                set
                {
                    this.inner.Position = value;
                    this.captured.Position = value;
                }
            }
            public override void Flush()
            {
                this.inner.Flush();
                this.captured.Flush();
            }
            public override int Read(byte[] buffer, int offset, int count)
            {
                var read = this.inner.Read(buffer, offset, count);
                // Reads copy nothing into the capture; they only advance its position by the count
                // read.
                this.captured.Position += read;
                return read;
            }
            public override int ReadByte()
            {
                var b = this.inner.ReadByte();
                if (b >= 0)
                    this.captured.Position++;
                return b;
            }
            public override long Seek(long offset, SeekOrigin origin)
            {
                this.captured.Seek(offset, origin);
                return this.inner.Seek(offset, origin);
            }
            public override void SetLength(long value)
            {
                this.inner.SetLength(value);
                this.captured.SetLength(value);
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                this.inner.Write(buffer, offset, count);
                this.captured.Write(buffer, offset, count);
            }
            public override void WriteByte(byte value)
            {
                this.inner.WriteByte(value);
                this.captured.WriteByte(value);
            }
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    // Only the captured copy is disposed here.
                    this.captured?.Dispose();
                }
            }
        }

        /// <summary>
        /// The request body is copied from the stream's current position, alongside the time (UTC),
        /// URL, method, client address and status. A request with no key is logged as "(not
        /// specified)".
        /// </summary>
        private static async Task LogApiAccess(HttpRequest request, byte[] responseBody, WrappedApiKey apiKey, int responseCode)
        {
            using (var ms = new SlimMemoryStream())
            {
                await request.InputStream.CopyToAsync(ms);

                await new DB.Context(false).ApiKeys_LogRequestAsync(
                    apiKey.KeyText ?? "(not specified)",
                    DateTime.UtcNow,
                    request.RawUrl,
                    request.HttpMethod,
                    request.UserHostAddress,
                    responseCode,
                    ms.ToArray(),
                    responseBody
                );
            }
        }
    }
    internal sealed class StoredProcInfo
    {
        public string StoredProc_Name { get; set; }
        public YNIndicator Internal_Indicator { get; set; }
        public string ReturnType_Name { get; set; }
        public string DataTableNames_Csv { get; set; }
        public string OutputPropertyNames_Csv { get; set; }
        public string Description_Text { get; set; }
        public string Remarks_Text { get; set; }
    }
    /// <summary>
    /// The checks run in a fixed order, each ending the request with its own status. With no keys
    /// configured the reply is 409; a missing key gives 400; an unknown name gives 403; a key
    /// without native API permission also gives 403.
    /// </summary>
    internal static class ApiKeyValidator
    {
        public static void ValidateKey(string requestApiKey)
        {
            var tabls = new DB.Context(false).ApiKeys_GetApiKeys();
            if (!tabls.Any())
            {
                throw new HandlerException(HttpStatusCode.Conflict, "The native API is not enabled because there are no API keys configured.");
            }
            if (string.IsNullOrEmpty(requestApiKey))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "Missing \"API_Key\" argument.");
            }

            var key = DB.ApiKeys_GetApiKeyByName(requestApiKey);
            if (key == null)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "The specified API key was not found.");
            }
            var apiKey = (ApiKey)Persistence.DeserializeFromPersistedObjectXml(key.ApiKey_Configuration);
            ValidateKey(apiKey);
        }
        public static void ValidateKey(ApiKey key)
        {
            // Comparing against true rejects both a null key and one whose flag is false.
            if (key?.AllowNativeApi != true)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "Use of the native API is forbidden with the specified API key.");
            }
        }
    }
}
