// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>The request a <see cref="Handler"/> is asked to handle (as given to an IHttpHandlerFactory).</summary>
    public sealed class GetHandlerParams
    {
        private readonly string url;

        public GetHandlerParams(HttpContext context, string requestType, string url, string pathTranslated)
        {
            this.Context = context;
            this.RequestType = requestType ?? context?.Request.HttpMethod;
            this.url = url;
            this.PathTranslated = pathTranslated;
        }

        public HttpContext Context { get; }
        public string RequestType { get; }
        public string PathTranslated { get; }
        /// <summary>The request's path (without query string), relative to the application's root.</summary>
        public string Url => this.url ?? AppRelativePath(this.Context);

        internal static string AppRelativePath(HttpContext context)
        {
            if (context == null)
                return null;
            var path = context.Request.Path;
            var root = context.Request.ApplicationPath ?? "/";
            if (root.Length > 1 && path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                path = path.Substring(root.Length);
            return path.Length == 0 ? "/" : path;
        }
    }
}
