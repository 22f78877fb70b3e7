// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Decides whether it handles a request (returning the IHttpHandler that does) or not (null). Registered with
    /// <see cref="DynamicHttpHandling.AddHandler(Handler)"/>; handlers are asked in the order they were added.
    /// </summary>
    public class Handler
    {
        private readonly Func<HttpContext, Task> process;

        protected Handler()
        {
        }

        /// <summary>A handler that runs the delegate for every request it is asked about.</summary>
        public Handler(Action<HttpContext> process)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));
            this.process = ctx => { process(ctx); return Task.CompletedTask; };
        }

        public virtual IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            if (this.process == null)
                return null;
            return new DelegatingHttpHandler(this.process.Method, this.process, false);
        }
    }
}
