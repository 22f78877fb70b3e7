// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>A handler that runs a delegate for the request (an asynchronous one is waited for).</summary>
    public sealed class DelegatingHttpHandler : IDelegatingHttpHandler
    {
        private readonly Func<HttpContext, Task> process;
        private readonly bool reusable;

        public DelegatingHttpHandler(Action<HttpContext> process, bool isReusable = false)
            : this(process?.Method, ctx => { process(ctx); return Task.CompletedTask; }, isReusable)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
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

        public void ProcessRequest(HttpContext context) => this.process(context).GetAwaiter().GetResult();
    }
}
