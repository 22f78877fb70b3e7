// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>Redirects to a URL (permanently: 301, else 302), optionally keeping the request's query string.</summary>
    public sealed class RedirectHandler : Handler
    {
        private readonly int statusCode;

        public RedirectHandler(string url, bool permanent = false, bool preservePath = false, bool usesAppRoot = true)
            : this(url, permanent ? 301 : 302, preservePath, usesAppRoot)
        {
        }

        /// <summary>A redirect with the given status code (301, 302, 307, 308).</summary>
        internal RedirectHandler(string url, int statusCode, bool preservePath, bool usesAppRoot)
        {
            this.Url = url ?? throw new ArgumentNullException(nameof(url));
            this.statusCode = statusCode;
            this.PreservePath = preservePath;
            this.UsesAppRoot = usesAppRoot;
        }

        public string Url { get; }
        public bool Permanent => this.statusCode == 301 || this.statusCode == 308;
        public bool PreservePath { get; }
        public bool UsesAppRoot { get; }

        /// <summary>The handler that redirects; its method is declared by this class, so the application can tell a redirect from other handlers.</summary>
        public override IHttpHandler GetHttpHandler(GetHandlerParams args) => new DelegatingHttpHandler(this.Redirect);

        private void Redirect(HttpContext context)
        {
            var target = this.Url;
            if (this.UsesAppRoot && target.StartsWith("/"))
            {
                var root = context.Request.ApplicationPath ?? "/";
                target = root.TrimEnd('/') + target;
            }
            if (this.PreservePath)
                target += context.Request.Url.Query;
            var response = context.Response;
            response.Clear();
            response.StatusCode = this.statusCode;
            response.RedirectLocation = target;
            context.ApplicationInstance?.CompleteRequest();
        }
    }
}
