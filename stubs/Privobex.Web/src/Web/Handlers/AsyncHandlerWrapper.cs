// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>Runs an asynchronous handler; called synchronously, it waits for the handler to finish.</summary>
    public sealed class AsyncHandlerWrapper : IHttpAsyncHandler
    {
        public AsyncHandlerWrapper(IHttpAsyncHandler handler)
        {
            this.Handler = handler ?? throw new ArgumentNullException(nameof(handler));
        }

        public IHttpAsyncHandler Handler { get; }
        public bool IsReusable => this.Handler.IsReusable;

        /// <summary>The handler's awaits keep the request (Mono keeps <see cref="HttpContext.Current"/> per thread), as a page's do.</summary>
        public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData) => RequestContextFlow.Run(() => this.Handler.BeginProcessRequest(context, cb, extraData));

        public void EndProcessRequest(IAsyncResult result) => this.Handler.EndProcessRequest(result);

        public void ProcessRequest(HttpContext context)
        {
            var result = this.Handler.BeginProcessRequest(context, null, null);
            if (!result.IsCompleted)
                result.AsyncWaitHandle.WaitOne();
            this.Handler.EndProcessRequest(result);
        }
    }
}
