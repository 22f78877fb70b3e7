using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Privobex.BuildMaster.Windows.ServiceApplication
{
    /// <summary>
    /// One <see cref="HttpListenerContext"/> as System.Web sees a request: the request's line, headers
    /// and body in, the status, headers and body out (sent whole at the end of the request).
    /// </summary>
    internal sealed class ListenerWorkerRequest : HttpWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly string appVirtualPath;
        private readonly string appPhysicalPath;
        private readonly byte[] body;
        private readonly string filePath;
        private readonly string pathInfo;
        private readonly MemoryStream output = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext context, string appVirtualPath, string appPhysicalPath)
        {
            this.context = context;
            this.appVirtualPath = appVirtualPath;
            this.appPhysicalPath = appPhysicalPath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? appPhysicalPath : appPhysicalPath + Path.DirectorySeparatorChar;

            using (var buffer = new MemoryStream())
            {
                if (context.Request.HasEntityBody)
                    context.Request.InputStream.CopyTo(buffer);
                this.body = buffer.ToArray();
            }

            // /Service.asmx/Method: the file is the first segment naming an existing file, the rest is path info.
            var path = context.Request.Url.AbsolutePath;
            this.filePath = path;
            this.pathInfo = string.Empty;
            for (int i = path.IndexOf('.'); i >= 0; i = path.IndexOf('.', i + 1))
            {
                int slash = path.IndexOf('/', i);
                if (slash < 0)
                    break;
                if (File.Exists(this.MapPath(path.Substring(0, slash))))
                {
                    this.filePath = path.Substring(0, slash);
                    this.pathInfo = path.Substring(slash);
                    break;
                }
            }
        }

        public override string GetUriPath() => this.context.Request.Url.AbsolutePath;
        public override string GetQueryString() => this.context.Request.Url.Query.TrimStart('?');
        public override byte[] GetQueryStringRawBytes() => Encoding.UTF8.GetBytes(this.GetQueryString());
        public override string GetRawUrl() => this.context.Request.RawUrl;
        public override string GetHttpVerbName() => this.context.Request.HttpMethod;
        public override string GetHttpVersion() => "HTTP/" + this.context.Request.ProtocolVersion.ToString(2);
        public override string GetProtocol() => this.context.Request.Url.Scheme;
        public override bool IsSecure() => this.context.Request.IsSecureConnection;
        public override string GetRemoteAddress() => this.context.Request.RemoteEndPoint.Address.ToString();
        public override int GetRemotePort() => this.context.Request.RemoteEndPoint.Port;
        public override string GetLocalAddress() => this.context.Request.LocalEndPoint.Address.ToString();
        public override int GetLocalPort() => this.context.Request.LocalEndPoint.Port;
        public override string GetServerName() => this.context.Request.Url.Host;

        public override string GetAppPath() => this.appVirtualPath;
        public override string GetAppPathTranslated() => this.appPhysicalPath;
        public override string GetFilePath() => this.filePath;
        public override string GetFilePathTranslated() => this.MapPath(this.filePath);
        public override string GetPathInfo() => this.pathInfo;

        public override string MapPath(string virtualPath)
        {
            var relative = virtualPath ?? string.Empty;
            if (relative.StartsWith(this.appVirtualPath, StringComparison.OrdinalIgnoreCase))
                relative = relative.Substring(this.appVirtualPath.Length);
            relative = relative.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(this.appPhysicalPath, relative);
        }

        public override string GetKnownRequestHeader(int index) => this.context.Request.Headers[GetKnownRequestHeaderName(index)];
        public override string GetUnknownRequestHeader(string name) => this.context.Request.Headers[name];

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = new List<string[]>();
            foreach (string name in this.context.Request.Headers)
            {
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new[] { name, this.context.Request.Headers[name] });
            }
            return headers.ToArray();
        }

        public override string GetServerVariable(string name)
        {
            switch (name)
            {
                case "HTTPS":
                    return this.IsSecure() ? "on" : "off";
                case "HTTP_USER_AGENT":
                    return this.context.Request.UserAgent;
                case "GATEWAY_INTERFACE":
                    return "CGI/1.1"; // as IIS says; System.Web then sends no chunks (the body goes out whole, with its length)
                default:
                    return null;
            }
        }

        public override byte[] GetPreloadedEntityBody() => this.body;
        public override int GetPreloadedEntityBodyLength() => this.body.Length;
        public override int GetTotalEntityBodyLength() => this.body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override int ReadEntityBody(byte[] buffer, int size) => 0;

        public override void SendStatus(int statusCode, string statusDescription)
        {
            this.context.Response.StatusCode = statusCode;
            this.context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            switch (index)
            {
                case HeaderContentLength:
                case HeaderTransferEncoding:
                case HeaderConnection:
                case HeaderKeepAlive:
                case HeaderServer:
                case HeaderDate:
                    return; // the listener writes these itself
                case HeaderContentType:
                    this.context.Response.ContentType = value;
                    return;
                default:
                    this.context.Response.AppendHeader(GetKnownResponseHeaderName(index), value);
                    return;
            }
        }

        public override void SendUnknownResponseHeader(string name, string value) => this.context.Response.AppendHeader(name, value);

        public override void SendResponseFromMemory(byte[] data, int length) => this.output.Write(data, 0, length);

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
                this.SendResponseFromFile(file.SafeFileHandle.DangerousGetHandle(), offset, length, file);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var file = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, false), FileAccess.Read))
                this.SendResponseFromFile(handle, offset, length, file);
        }

        private void SendResponseFromFile(IntPtr handle, long offset, long length, Stream file)
        {
            if (length < 0)
                length = file.Length - offset;
            file.Position = offset;
            var buffer = new byte[81920];
            while (length > 0)
            {
                int read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, length));
                if (read <= 0)
                    break;
                this.output.Write(buffer, 0, read);
                length -= read;
            }
        }

        public override void FlushResponse(bool finalFlush)
        {
        }

        public override void EndOfRequest()
        {
            try
            {
                this.context.Response.ContentLength64 = this.output.Length;
                this.output.Position = 0;
                this.output.CopyTo(this.context.Response.OutputStream);
                this.context.Response.Close();
            }
            catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException or IOException)
            {
                // the client went away
            }
        }

        public override void CloseConnection() => this.context.Response.Abort();
    }
}
