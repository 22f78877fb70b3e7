using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>Runs a System.Web page through its whole life cycle for one GET or POST, without a web server.</summary>
    internal static class PageHost
    {
        private static readonly string AppDir = Path.Combine(Path.GetTempPath(), "bm-web-tests");

        /// <summary>Makes this app domain an application of System.Web (Mono reads these as ApplicationHost sets them).</summary>
        static PageHost()
        {
            Directory.CreateDirectory(AppDir);
            var domain = System.AppDomain.CurrentDomain;
            domain.SetData(".appDomain", "*");
            domain.SetData(".appPath", AppDir + Path.DirectorySeparatorChar);
            domain.SetData(".appVPath", "/");
            domain.SetData(".appId", "bm-web-tests");
            domain.SetData(".domainId", "bm-web-tests");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", Path.GetDirectoryName(typeof(object).Assembly.Location));
        }

        public static string Get(IHttpHandler page, string url = "/test.aspx") => Run(page, "GET", url, null);

        public static string Post(IHttpHandler page, NameValueCollection form) => Run(page, "POST", "/test.aspx", form);

        /// <summary>Runs a request: the handler given, or the one <paramref name="route"/> picks for the request's context.</summary>
        public static string Run(IHttpHandler handler, string verb, string url, NameValueCollection form, System.Func<HttpContext, IHttpHandler> route = null)
            => Run(handler, verb, url, form, route, out _);

        /// <summary>As <see cref="Run(IHttpHandler, string, string, NameValueCollection, System.Func{HttpContext, IHttpHandler})"/>, giving the response's status code too; an async handler runs to its end.</summary>
        public static string Run(IHttpHandler handler, string verb, string url, NameValueCollection form, System.Func<HttpContext, IHttpHandler> route, out int status)
            => Run(handler, verb, url, form, null, route, out status);

        /// <summary>As above, with request headers (cookies, keys) sent too.</summary>
        public static string Run(IHttpHandler handler, string verb, string url, NameValueCollection form, NameValueCollection headers, System.Func<HttpContext, IHttpHandler> route, out int status)
            => Run(handler, verb, url, form, headers, route, out status, out _);

        /// <summary>As above, giving the response's headers too.</summary>
        public static string Run(IHttpHandler handler, string verb, string url, NameValueCollection form, NameValueCollection headers, System.Func<HttpContext, IHttpHandler> route, out int status, out NameValueCollection responseHeaders)
        {
            var output = new StringWriter();
            var request = new WorkerRequest(verb, url, form, output, headers ?? new NameValueCollection());
            var context = new HttpContext(request);
            HttpContext.Current = context;
            try
            {
                handler = handler ?? route(context);
                if (handler is IHttpAsyncHandler async)
                {
                    var result = async.BeginProcessRequest(context, null, null);
                    result.AsyncWaitHandle.WaitOne();
                    async.EndProcessRequest(result);
                }
                else
                {
                    handler.ProcessRequest(context);
                }
                context.Response.Flush();
            }
            finally
            {
                HttpContext.Current = null;
            }
            status = request.Status;
            responseHeaders = request.ResponseHeaders;
            return output.ToString();
        }

        private sealed class WorkerRequest : HttpWorkerRequest
        {
            private readonly string verb;
            private readonly string path;
            private readonly string query;
            private readonly byte[] body;
            private readonly TextWriter output;
            private readonly NameValueCollection headers;

            public WorkerRequest(string verb, string url, NameValueCollection form, TextWriter output, NameValueCollection headers)
            {
                this.headers = headers;
                this.verb = verb;
                int q = url.IndexOf('?');
                this.path = q < 0 ? url : url.Substring(0, q);
                this.query = q < 0 ? string.Empty : url.Substring(q + 1);
                this.output = output;
                var sb = new StringBuilder();
                if (form != null)
                {
                    foreach (string key in form)
                    {
                        if (sb.Length > 0)
                            sb.Append('&');
                        sb.Append(HttpUtility.UrlEncode(key)).Append('=').Append(HttpUtility.UrlEncode(form[key]));
                    }
                }
                this.body = Encoding.UTF8.GetBytes(sb.ToString());
            }

            public override string GetUriPath() => this.path;
            public override string GetQueryString() => this.query;
            public override string GetRawUrl() => this.query.Length == 0 ? this.path : this.path + "?" + this.query;
            public override string GetHttpVerbName() => this.verb;
            public override string GetHttpVersion() => "HTTP/1.0";
            public override string GetRemoteAddress() => "127.0.0.1";
            public override int GetRemotePort() => 0;
            public override string GetLocalAddress() => "127.0.0.1";
            public override int GetLocalPort() => 80;
            public override string GetAppPath() => "/";
            public override string GetFilePath() => this.path;
            public override string GetAppPathTranslated() => AppDir + Path.DirectorySeparatorChar;
            public override string GetFilePathTranslated() => Path.Combine(AppDir, this.path.TrimStart('/'));
            public override string GetPathInfo() => string.Empty;
            public override string MapPath(string virtualPath) => Path.Combine(AppDir, (virtualPath ?? string.Empty).TrimStart('/', '~').Replace('/', Path.DirectorySeparatorChar));
            public override string GetKnownRequestHeader(int index)
            {
                if (this.verb == "POST" && index == HeaderContentType)
                    return "application/x-www-form-urlencoded";
                if (this.verb == "POST" && index == HeaderContentLength)
                    return this.body.Length.ToString();
                return this.headers[GetKnownRequestHeaderName(index)];
            }
            public override string GetUnknownRequestHeader(string name) => this.headers[name];
            public override string[][] GetUnknownRequestHeaders()
                => this.headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0).Select(k => new[] { k, this.headers[k] }).ToArray();
            public override byte[] GetPreloadedEntityBody() => this.verb == "POST" ? this.body : null;
            public override int GetPreloadedEntityBodyLength() => this.verb == "POST" ? this.body.Length : 0;
            public override int GetTotalEntityBodyLength() => this.GetPreloadedEntityBodyLength();
            public override bool IsEntireEntityBodyIsPreloaded() => true;
            public int Status { get; private set; } = 200;
            public override void SendStatus(int statusCode, string statusDescription) => this.Status = statusCode;
            public NameValueCollection ResponseHeaders { get; } = new NameValueCollection();
            public override void SendKnownResponseHeader(int index, string value) => this.ResponseHeaders[GetKnownResponseHeaderName(index)] = value;
            public override void SendUnknownResponseHeader(string name, string value) => this.ResponseHeaders[name] = value;
            public override void SendResponseFromMemory(byte[] data, int length) => this.output.Write(Encoding.UTF8.GetString(data, 0, length));
            public override void SendResponseFromFile(string filename, long offset, long length) { }
            public override void SendResponseFromFile(IntPtr handle, long offset, long length) { }
            public override void FlushResponse(bool finalFlush) { }
            public override void EndOfRequest() { }
        }
    }
}
