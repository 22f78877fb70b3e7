// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>Redirects to a URL (permanently: 301, else 302), optionally keeping the rest of the request's path and its query string.</summary>
    public sealed class RedirectHandler : Handler
    {
        public RedirectHandler(string url, bool permanent = false, bool preservePath = false, bool usesAppRoot = true)
        {
            this.Url = url ?? throw new ArgumentNullException(nameof(url));
            this.Permanent = permanent;
            this.PreservePath = preservePath;
            this.UsesAppRoot = usesAppRoot;
        }

        public string Url { get; }
        public bool Permanent { get; }
        public bool PreservePath { get; }
        public bool UsesAppRoot { get; }

        public override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            return new DelegatingHttpHandler(ctx =>
            {
                var target = this.Url;
                if (this.UsesAppRoot && target.StartsWith("/"))
                {
                    var root = ctx.Request.ApplicationPath ?? "/";
                    target = root.TrimEnd('/') + target;
                }
                if (this.PreservePath)
                {
                    var query = ctx.Request.Url.Query;
                    target += query;
                }
                if (this.Permanent)
                    ctx.Response.RedirectPermanent(target, false);
                else
                    ctx.Response.Redirect(target, false);
                ctx.ApplicationInstance?.CompleteRequest();
            });
        }
    }
}
