// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Privobex.Serialization;

namespace Privobex.Web.Handlers.Api
{
    /// <summary>
    /// An API endpoint reached with an API key: the key is read from the X-ApiKey header, the API_Key property of a
    /// JSON body, or the key/API_Key query-string or form value, and looked up through the function the application
    /// gave <see cref="Initialize"/>; every request is logged (key, request, status and response body) through the
    /// application's log function. The handler decides what the key allows.
    /// </summary>
    public abstract class ApiKeySecuredHandler : StandardApiHandler
    {
        private const string NotSpecified = "(not specified)";

        private static Func<IEnumerable<object>> getApiKeys;
        private static Func<string, object> getApiKey;
        private static Func<LogRequestInput, Task> logRequest;

        /// <summary>
        /// Gives the handlers the application's API keys (a key row whose ApiKey_Configuration holds the persisted
        /// <see cref="ApiKey"/>, or the key itself) and where requests are logged. The native API's stored procedures
        /// and their permissions are read by the application's own handlers, so those arguments are not kept here.
        /// </summary>
        public static void Initialize(
            Type databaseTypeToScanForStoredProcedures,
            Type databaseTypeToScanForExecutionPermissions,
            Func<IEnumerable<object>> getStoredProcsFunc,
            Func<IEnumerable<object>> getApiKeysFunc,
            Func<string, object> getApiKeyFunc,
            Func<LogRequestInput, Task> logRequestFunc)
        {
            getApiKeys = getApiKeysFunc ?? throw new ArgumentNullException(nameof(getApiKeysFunc));
            getApiKey = getApiKeyFunc ?? throw new ArgumentNullException(nameof(getApiKeyFunc));
            logRequest = logRequestFunc;
        }

        /// <summary>Whether the response may be gzip-compressed when the client accepts it.</summary>
        protected virtual bool AllowGZip => false;

        protected abstract Task ProcessRequestInternalAsync(HttpContext context, LoggedResponseStream output, WrappedApiKey apiKey);

        protected sealed override async Task ProcessRequestInternalAsync(HttpContext context)
        {
            var started = DateTimeOffset.Now;
            var apiKey = ReadApiKey(context.Request);
            var requestBody = await ReadBodyAsync(context.Request).ConfigureAwait(true); // before the handler, whose readers may close the stream
            try
            {
                if (this.AllowGZip && (context.Request.Headers["Accept-Encoding"] ?? string.Empty).IndexOf("gzip", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    using (var buffer = new MemoryStream())
                    {
                        byte[] logged;
                        using (var gzip = new GZipStream(buffer, CompressionMode.Compress, true))
                        using (var output = new LoggedResponseStream(gzip))
                        {
                            await this.ProcessRequestInternalAsync(context, output, apiKey).ConfigureAwait(true);
                            logged = output.ToArray();
                        }
                        context.Response.AppendHeader("Content-Encoding", "gzip");
                        buffer.Position = 0;
                        await buffer.CopyToAsync(context.Response.OutputStream).ConfigureAwait(true);
                        await LogAsync(context, apiKey, requestBody, started, context.Response.StatusCode, logged).ConfigureAwait(true);
                    }
                }
                else
                {
                    using (var output = new LoggedResponseStream(context.Response.OutputStream))
                    {
                        await this.ProcessRequestInternalAsync(context, output, apiKey).ConfigureAwait(true);
                        await LogAsync(context, apiKey, requestBody, started, context.Response.StatusCode, output.ToArray()).ConfigureAwait(true);
                    }
                }
            }
            catch (HttpException ex)
            {
                await LogAsync(context, apiKey, requestBody, started, ex.GetHttpCode(), Encoding.UTF8.GetBytes(ex.Message)).ConfigureAwait(true);
                throw;
            }
        }

        /// <summary>
        /// Refuses a key the native API may not be used with: 409 while no key is configured at all, 403 for an unknown
        /// key or one without native API access.
        /// </summary>
        protected static void ValidateKey(ApiKey key)
        {
            EnsureInitialized();
            if (!getApiKeys().Any())
                throw new HandlerException(HttpStatusCode.Conflict, "The native API is not enabled because there are no API keys configured.");
            if (key == null)
                throw new HandlerException(HttpStatusCode.Forbidden, "The specified API key was not found.");
            if (!key.AllowNativeApi)
                throw new HandlerException(HttpStatusCode.Forbidden, "Use of the native API is forbidden with the specified API key.");
        }

        private static void EnsureInitialized()
        {
            if (getApiKey == null)
                throw new InvalidOperationException("ApiKeySecuredHandler.Initialize has not been called.");
        }

        private static WrappedApiKey ReadApiKey(HttpRequest request)
        {
            string text = request.Headers["X-ApiKey"];
            if (string.IsNullOrEmpty(text))
            {
                if ((request.ContentType ?? string.Empty).StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                {
                    string body;
                    using (var reader = new RequestInputStreamReader(request.InputStream, request.ContentEncoding))
                        body = reader.ReadToEnd();
                    if (!string.IsNullOrWhiteSpace(body) && new JavaScriptSerializer().DeserializeObject(body) is Dictionary<string, object> json)
                        text = json.Where(p => string.Equals(p.Key, "API_Key", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value as string).LastOrDefault();
                }
                else
                {
                    text = request.QueryString["key"] ?? request.Form["key"] ?? request.QueryString["API_Key"] ?? request.Form["API_Key"];
                }
            }
            return new WrappedApiKey(text);
        }

        private static ApiKey ReadKey(object stored)
        {
            if (stored == null || stored is ApiKey)
                return (ApiKey)stored;
            var xml = stored as string ?? stored.GetType().GetProperty("ApiKey_Configuration")?.GetValue(stored) as string;
            return string.IsNullOrEmpty(xml) ? null : Persistence.DeserializeFromPersistedObjectXml(xml) as ApiKey;
        }

        private static async Task<byte[]> ReadBodyAsync(HttpRequest request)
        {
            using (var copy = new MemoryStream())
            {
                var input = request.InputStream;
                if (input.CanSeek)
                    input.Position = 0;
                await input.CopyToAsync(copy).ConfigureAwait(true);
                if (input.CanSeek)
                    input.Position = 0;
                return copy.ToArray();
            }
        }

        private static async Task LogAsync(HttpContext context, WrappedApiKey apiKey, byte[] requestBody, DateTimeOffset started, int statusCode, byte[] responseBody)
        {
            if (logRequest == null)
                return;
            var request = context.Request;
            await logRequest(new LogRequestInput
            {
                ApiKey = apiKey.KeyText ?? NotSpecified,
                RequestDate = started,
                RequestUrl = request.RawUrl,
                RequestMethod = request.HttpMethod,
                RequestIpAddress = request.UserHostAddress,
                ResponseStatusCode = statusCode,
                RequestBody = requestBody,
                ResponseBody = responseBody
            }).ConfigureAwait(true);
        }

        /// <summary>The key text a request gave and the key it names (null when none is stored under that text).</summary>
        protected sealed class WrappedApiKey
        {
            public WrappedApiKey(string text)
            {
                if (string.IsNullOrEmpty(text))
                    return;
                EnsureInitialized();
                this.KeyText = text;
                this.Key = ReadKey(getApiKey(text));
            }

            public string KeyText { get; }
            public ApiKey Key { get; }
        }

        /// <summary>Reads a request body and, when disposed, leaves the stream open and rewound so it can be read again (for the log).</summary>
        protected sealed class RequestInputStreamReader : StreamReader
        {
            public RequestInputStreamReader(Stream stream)
                : base(stream, new UTF8Encoding(false), true, 1024, true)
            {
            }

            public RequestInputStreamReader(Stream stream, Encoding encoding)
                : base(stream, encoding ?? new UTF8Encoding(false), false, 1024, true)
            {
            }

            protected override void Dispose(bool disposing)
            {
                var stream = this.BaseStream;
                base.Dispose(disposing);
                if (disposing && stream != null && stream.CanSeek)
                    stream.Position = 0;
            }
        }

        /// <summary>The response stream a handler writes to: what is written goes on to the response and is kept for the log.</summary>
        protected sealed class LoggedResponseStream : Stream
        {
            private readonly Stream inner;
            private readonly MemoryStream captured = new MemoryStream();

            public LoggedResponseStream(Stream inner)
            {
                this.inner = inner ?? throw new ArgumentNullException(nameof(inner));
            }

            /// <summary>Set by a handler whose response (an image, a redirect) is not to be logged.</summary>
            public bool SkipLoggingResponse { get; set; }

            /// <summary>The bytes written, or null when the response is not logged.</summary>
            public byte[] ToArray() => this.SkipLoggingResponse ? null : this.captured.ToArray();

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => this.captured.Length;
            public override long Position
            {
                get => this.captured.Position;
                set => throw new NotSupportedException();
            }

            public override void Flush() => this.inner.Flush();
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();

            public override void Write(byte[] buffer, int offset, int count)
            {
                this.inner.Write(buffer, offset, count);
                this.captured.Write(buffer, offset, count);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                    this.captured.Dispose();
                base.Dispose(disposing);
            }
        }
    }
}
