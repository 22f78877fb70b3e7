// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Collections;
using System.Runtime.Caching;
using System.Security.Principal;
using System.Web;

namespace Privobex.Web
{
    /// <summary>
    /// The HTTP context of the current request (null outside one), with a cache of the
    /// application's own (a <see cref="MemoryCache"/> shared by all requests).
    /// </summary>
    public sealed class AhHttpContext
    {
        private static readonly MemoryCache SharedCache = new("Privobex.Web.AhHttpContext");

        private AhHttpContext(HttpContext context) => this.HttpContext = context;

        public static AhHttpContext Current => System.Web.HttpContext.Current is { } c ? new AhHttpContext(c) : null;

        public HttpContext HttpContext { get; }
        public MemoryCache Cache => SharedCache;
        public HttpRequest Request => this.HttpContext.Request;
        public HttpResponse Response => this.HttpContext.Response;
        public IDictionary Items => this.HttpContext.Items;
        public IPrincipal User
        {
            get => this.HttpContext.User;
            set => this.HttpContext.User = value;
        }

        public static implicit operator HttpContext(AhHttpContext context) => context?.HttpContext;
        public static implicit operator AhHttpContext(HttpContext context) => context == null ? null : new AhHttpContext(context);
    }
}
