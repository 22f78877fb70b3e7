// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web;
using System.Web.Hosting;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Serves client files (scripts, styles, images) from an assembly's embedded resources, else from the web root;
    /// a file found nowhere is answered with an empty placeholder of its type.
    /// </summary>
    public sealed class ClientResourceHandler : Handler
    {
        private static readonly byte[] BlankGif = Convert.FromBase64String("R0lGODlhAQABAIAAAAAAAP///yH5BAEAAAAALAAAAAABAAEAAAIBRAA7");
        private readonly Assembly assembly;
        private readonly string basePath;
        private readonly bool fallBackToWebRoot;

        public ClientResourceHandler(Assembly assembly, string basePath)
        {
            this.assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            this.basePath = (basePath ?? string.Empty).TrimEnd('/');
            this.fallBackToWebRoot = true;
        }

        public ClientResourceHandler(Assembly assembly, bool fallBackToWebRoot)
        {
            this.assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            this.basePath = string.Empty;
            this.fallBackToWebRoot = fallBackToWebRoot;
        }

        public override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            var url = args.Url;
            if (string.IsNullOrEmpty(url))
                return null;
            var relative = url;
            if (this.basePath.Length > 0 && relative.StartsWith(this.basePath + "/", StringComparison.OrdinalIgnoreCase))
                relative = relative.Substring(this.basePath.Length);
            return new DelegatingHttpHandler(ctx => this.Serve(ctx, url, relative), true);
        }

        /// <summary>
        /// The file at the physical path when it exists, else the embedded resource of that relative path, else an
        /// empty stream (the page still opens without the file).
        /// </summary>
        public Stream GetResourceStream(string physicalPath, string resourcePath)
        {
            if (this.fallBackToWebRoot && !string.IsNullOrEmpty(physicalPath) && File.Exists(physicalPath))
                return File.OpenRead(physicalPath);

            var resourceName = (resourcePath ?? string.Empty).TrimStart('/').Replace('/', '.');
            var found = this.assembly.GetManifestResourceNames().FirstOrDefault(n => n.Equals(resourceName, StringComparison.OrdinalIgnoreCase) || n.EndsWith("." + resourceName, StringComparison.OrdinalIgnoreCase));
            return found != null ? this.assembly.GetManifestResourceStream(found) : new MemoryStream();
        }

        private void Serve(HttpContext context, string url, string relative)
        {
            var response = context.Response;
            response.ContentType = MimeMapping.GetMimeMapping(url);
            response.Cache.SetCacheability(HttpCacheability.Public);
            response.Cache.SetMaxAge(TimeSpan.FromDays(1));

            var resourceName = relative.TrimStart('/').Replace('/', '.');
            var found = this.assembly.GetManifestResourceNames().FirstOrDefault(n => n.Equals(resourceName, StringComparison.OrdinalIgnoreCase) || n.EndsWith("." + resourceName, StringComparison.OrdinalIgnoreCase));
            if (found != null)
            {
                using (var stream = this.assembly.GetManifestResourceStream(found))
                    stream.CopyTo(response.OutputStream);
                return;
            }

            if (this.fallBackToWebRoot)
            {
                var root = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
                var file = Path.GetFullPath(Path.Combine(root, url.TrimStart('/').Replace('/', Path.DirectorySeparatorChar)));
                if (file.StartsWith(Path.GetFullPath(root), StringComparison.Ordinal) && File.Exists(file))
                {
                    response.TransmitFile(file);
                    return;
                }
            }

            // placeholder: the page still opens without the file
            if (response.ContentType.StartsWith("image/svg", StringComparison.OrdinalIgnoreCase))
                response.Write("<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"1\" height=\"1\"/>");
            else if (response.ContentType.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                response.ContentType = "image/gif";
                response.OutputStream.Write(BlankGif, 0, BlankGif.Length);
            }
        }
    }
}
