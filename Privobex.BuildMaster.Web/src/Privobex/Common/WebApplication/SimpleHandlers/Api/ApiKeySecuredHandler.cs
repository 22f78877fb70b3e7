/*
 * Serves API requests that carry an API key. Before the subclass runs, the key text is taken from
 * the request and looked up. The subclass then writes its response through a LoggedResponseStream,
 * which keeps a copy of every byte written. Afterwards the request, that copy, the key text and
 * the status code are stored as an access-log entry. When AllowGZip is on and the client accepts
 * compression, the response is built in memory, gzipped and sent with an exact Content-Length. A
 * HandlerException is logged with its message as the body and then rethrown for SharedApiHandler
 * to turn into the error response.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.ApiKeys;
using Privobex.BuildMaster.Data;
using Privobex.Diagnostics;
using Privobex.IO;
using Privobex.Serialization;
using Privobex.Web;
using Newtonsoft.Json.Linq;
using static Privobex.BuildMaster.Data.DB;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api
{
    internal abstract class ApiKeySecuredHandler : SharedApiHandler
    {
        /// <summary>
        /// Pairs the key text from the request with the stored ApiKey it names. KeyText stays null
        /// when no text was given, and Key stays null when the text is null or empty or when no
        /// stored key has that name.
        /// </summary>
        protected sealed class WrappedApiKey
        {
            public WrappedApiKey(string text)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    this.KeyText = text;
                    var persisted = DB.ApiKeys_GetApiKeyByName(text);
                    if (persisted != null)
                    {
                        // The stored configuration is persisted object XML and is turned back into
                        // an ApiKey here, which is the same conversion ValidateKey(string) uses.
                        this.Key = (ApiKey)Persistence.DeserializeFromPersistedObjectXml(persisted.ApiKey_Configuration);
                    }
                }
            }
            public string KeyText { get; }
            public ApiKey Key { get; }
        }

        /// <summary>
        /// Reads the request body without taking ownership of it. Both constructors pass leaveOpen
        /// true, and disposal rewinds a seekable stream to position 0, so the body can be read
        /// again later, as LogApiAccess does when it copies it.
        /// </summary>
        protected sealed class RequestInputStreamReader : StreamReader
        {
            /// <summary>
            /// With no explicit encoding this reader starts from PrivobexLib.UTF8Encoding and lets
            /// a byte-order mark override it; the second constructor turns that detection off and
            /// uses the caller's encoding as given.
            /// </summary>
            public RequestInputStreamReader(Stream stream) : base(stream, PrivobexLib.UTF8Encoding, true, 1024, true)
            {
            }
            public RequestInputStreamReader(Stream stream, Encoding encoding) : base(stream, encoding, false, 1024, true)
            {
            }

            /// <summary>
            /// Does nothing when not disposing, so only an explicit Dispose closes the reader and
            /// rewinds the request stream.
            /// </summary>
            protected sealed override void Dispose(bool disposing)
            {
                if (disposing && this.BaseStream != null)
                {
                    base.Dispose(disposing);

                    if (this.BaseStream.CanSeek)
                        this.BaseStream.Position = 0;
                }
            }
        }
        /// <summary>
        /// Passes every call through to the inner stream while mirroring writes into an in-memory
        /// copy, so the response can be logged after the subclass finishes. With gzip the inner
        /// stream is the GZipStream, so the copy holds the uncompressed bytes.
        /// </summary>
        protected sealed class LoggedResponseStream : Stream
        {
            private Stream inner;
            private SlimMemoryStream captured;

            public LoggedResponseStream(Stream inner)
            {
                if (inner == null)
                    throw new ArgumentNullException(nameof(inner));

                this.inner = inner;
                this.captured = new SlimMemoryStream();
            }
			
			/// <summary>
			/// A subclass sets this to keep its response out of the access log; ToArray then
			/// returns null, and the caller skips LogApiAccess.
			/// </summary>
			public bool SkipLoggingResponse { get; set; }

            public byte[] ToArray()
            {
                if (this.SkipLoggingResponse)
                    return null;

                return this.captured.ToArray();
            }

            public override bool CanRead => this.inner.CanRead;
            public override bool CanSeek => this.inner.CanSeek;
            public override bool CanWrite => this.inner.CanWrite;
            public override long Length => this.inner.Length;

            /// <summary>
            /// Setting the position moves both streams, so later writes land at the same offset in
            /// the copy as in the real output.
            /// </summary>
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

            /// <summary>
            /// Reads only from the inner stream. The copy is not filled; its position is just
            /// advanced by the byte count so that offsets stay aligned with the inner stream.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                var ret = this.inner.Read(buffer, offset, count);

                this.captured.Position += ret;

                return ret;
            }

            public override int ReadByte()
            {
                var ret = this.inner.ReadByte();

                if (ret >= 0)
                    this.captured.Position++;

                return ret;
            }

            /// <summary>
            /// The seek is applied to the copy first, and then the inner stream's result is
            /// returned.
            /// </summary>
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

            /// <summary>
            /// Each write goes to the real output first and then to the copy, so if the inner write
            /// throws, the copy is not updated.
            /// </summary>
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

            /// <summary>
            /// Disposes only the captured copy. The inner stream is left to its owner, which in the
            /// gzip branch is the using block around the GZipStream.
            /// </summary>
            protected sealed override void Dispose(bool disposing)
            {
	            base.Dispose(disposing);
                if (disposing)
                {
                    this.captured?.Dispose();
                }
            }
        }

        /// <summary>
        /// Whatever the subclass writes to output is what gets logged and, when gzip is used, what
        /// gets compressed.
        /// </summary>
        protected abstract Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey);
        protected sealed override async Task ProcessRequestInternalAsync(HttpContext context)
        {
            // Looking up the key never rejects a request; ValidateKey does the checking. The
            // lookup may read a JSON body, which the reader rewinds afterwards.
            var apiKey = TryGetApiKey(context);

            try
            {
                if (this.AllowGZip && context.CompressionSupported())
                {
                    using (var compressed = new MemoryStream())
                    {
                        // leaveOpen is true, so disposing the GZipStream flushes the gzip footer
                        // into compressed without closing it. The headers are added only after
                        // this using block ends, so compressed.Length includes that footer.
                        using (var gzipStream = new GZipStream(compressed, CompressionMode.Compress, true))
                        using (var logStream = new LoggedResponseStream(gzipStream))
                        {
                            await this.ProcessRequestInternalAsync(context, logStream, apiKey);

                            // Logging happens while the LoggedResponseStream is still open,
                            // because disposing it discards the captured copy.
                            if (!logStream.SkipLoggingResponse)
                                await LogApiAccess(context.Request, logStream.ToArray(), apiKey, context.Response.StatusCode);
                        }

                        context.Response.AppendHeader("Content-Encoding", "gzip");
                        context.Response.AppendHeader("Content-Length", compressed.Length.ToString());
                        context.Response.BufferOutput = false;

                        // Writing left compressed at its end; without this rewind, CopyToAsync
                        // would send nothing.
                        compressed.Position = 0;

                        await compressed.CopyToAsync(context.Response.OutputStream);
                    }
                }
                else
                {
                    using (var logStream = new LoggedResponseStream(context.Response.OutputStream))
                    {
                        await this.ProcessRequestInternalAsync(context, logStream, apiKey);

                        if (!logStream.SkipLoggingResponse)
                            await LogApiAccess(context.Request, logStream.ToArray(), apiKey, context.Response.StatusCode);
                    }
                }
            }
            catch (HandlerException ex)
            {
                // Only a HandlerException is logged here, with its message recorded as the
                // response body; other exceptions reach SharedApiHandler without an access-log
                // entry.
                await LogApiAccess(context.Request, PrivobexLib.UTF8Encoding.GetBytes(ex.Message), apiKey, ex.StatusCode);
                throw;
            }
        }

        /// <summary>
        /// Off unless a subclass overrides it. Even when it is on, gzip is used only if the request
        /// indicates that compression is supported.
        /// </summary>
        protected virtual bool AllowGZip => false;

        /// <summary>
        /// The checks run in a fixed order: no API keys configured at all gives 409, an empty key
        /// gives 400, an unknown name gives 403, and a known key without native API access gives
        /// 403.
        /// </summary>
        public static void ValidateKey(string requestApiKey)
        {
            if (!new Context(false).ApiKeys_GetApiKeys().Any())
            {
                throw new HandlerException(HttpStatusCode.Conflict, "The native API is not enabled because there are no API keys configured.");
            }
            if (string.IsNullOrEmpty(requestApiKey))
            {
                throw new HandlerException(HttpStatusCode.BadRequest, "Missing \"API_Key\" argument.");
            }

            var key = Privobex.BuildMaster.Data.DB.ApiKeys_GetApiKeyByName(requestApiKey);
            if (key == null)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "The specified API key was not found.");
            }

            ValidateKey((ApiKey)Persistence.DeserializeFromPersistedObjectXml(key.ApiKey_Configuration));
        }
        /// <summary>
        /// A null key fails as well, since null?.AllowNativeApi is not true.
        /// </summary>
        public static void ValidateKey(ApiKey key)
        {
            if (key?.AllowNativeApi != true)
            {
                throw new HandlerException(HttpStatusCode.Forbidden, "Use of the native API is forbidden with the specified API key.");
            }
        }

        /// <summary>
        /// Key sources in order of precedence: the X-ApiKey header; then, for a JSON body, its
        /// API_Key property; otherwise the query or form value named key, then API_Key. For
        /// example, a request with the header set and ?key=other uses the header value.
        /// </summary>
        private WrappedApiKey TryGetApiKey(HttpContext context)
        {
            string apiKeyText = null;

            var headerApiKey = context.Request.Headers["X-ApiKey"];
            if (!string.IsNullOrEmpty(headerApiKey))
            {
                apiKeyText = headerApiKey;
            }
            else
            {
                // A null content type makes this comparison null > -1, which is false, so such
                // requests fall through to the query and form branch.
                if (context.Request.ContentType?.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    using (var r = new RequestInputStreamReader(context.Request.InputStream, context.Request.ContentEncoding))
                    using (var jsonReader = new Newtonsoft.Json.JsonTextReader(r))
                    {
                        // The body must be a JSON object for JObject.Load to succeed. Property
                        // names are matched ignoring case, and if several match, the last one
                        // wins.
                        var root = JObject.Load(jsonReader);
                        foreach (var p in root.Properties())
                        {
                            if (string.Equals(p.Name, "API_Key", StringComparison.OrdinalIgnoreCase))
                                apiKeyText = (string)p;
                        }
                    }
                }
                else
                {
                    // Each ?? falls through only on null, so key= with no value stops the search,
                    // and WrappedApiKey then treats the empty text as no key.
                    apiKeyText = context.Request.QueryString["key"]
                        ?? context.Request.Form["key"]
                        ?? context.Request.QueryString["API_Key"]
                        ?? context.Request.Form["API_Key"];
                }
            }

            return new WrappedApiKey(apiKeyText);
        }

        /// <summary>
        /// Copies the request body from the stream's current position, which is 0 again after a
        /// JSON key lookup. A missing key text is recorded as "(not specified)", and the time is
        /// taken in UTC.
        /// </summary>
        private static async Task LogApiAccess(HttpRequest request, byte[] responseBody, WrappedApiKey apiKey, int responseCode)
        {
            using (var requestBodyStream = new SlimMemoryStream())
            {
                await request.InputStream.CopyToAsync(requestBodyStream);

                using (var context = new Context(false))
                {
                    await context.ApiKeys_LogRequestAsync(apiKey.KeyText ?? "(not specified)",
                        DateTime.UtcNow,
                        request.RawUrl,
                        request.HttpMethod,
                        request.UserHostAddress,
                        responseCode,
                        requestBodyStream.ToArray(),
                        responseBody
                    );
                }
            }
        }
    }
}
