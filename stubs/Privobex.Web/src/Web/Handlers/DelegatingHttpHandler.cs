// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>A handler that runs a delegate for the request (an asynchronous one is waited for).</summary>
    public sealed class DelegatingHttpHandler : IDelegatingHttpHandler, Privobex.Licensing.ILicenseable
    {
        private readonly Func<HttpContext, Task> process;
        private readonly bool reusable;
        private readonly bool secure;
        private readonly bool requiresActiveLicense = true;

        public DelegatingHttpHandler(Action<HttpContext> process, bool isReusable = false)
            : this(process?.Method, ctx => { process(ctx); return Task.CompletedTask; }, isReusable)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
        }

        /// <summary>
        /// A handler that, when <paramref name="secure"/>, answers 401 to a request with no signed-in user, and
        /// that needs a valid licence (checked by the web module) only when <paramref name="requiresActiveLicense"/>.
        /// </summary>
        public DelegatingHttpHandler(Action<HttpContext> process, bool secure, bool requiresActiveLicense)
            : this(process, false)
        {
            this.secure = secure;
            this.requiresActiveLicense = requiresActiveLicense;
        }

        public DelegatingHttpHandler(Func<HttpContext, Task> process, bool isReusable = false)
            : this(process?.Method, process, isReusable)
        {
        }

        internal DelegatingHttpHandler(MethodInfo method, Func<HttpContext, Task> process, bool isReusable)
        {
            this.Method = method;
            this.process = process ?? throw new ArgumentNullException(nameof(process));
            this.reusable = isReusable;
        }

        public MethodInfo Method { get; }
        public bool IsReusable => this.reusable;
        bool Privobex.Licensing.ILicenseable.LicenseRequired => this.requiresActiveLicense;

        public void ProcessRequest(HttpContext context)
        {
            if (this.secure && context.User?.Identity?.IsAuthenticated != true)
            {
                context.Response.StatusCode = 401;
                return;
            }

            TaskAsyncResult.Wait(RequestContextFlow.Run(() => this.process(context)), context);
        }
    }
}
