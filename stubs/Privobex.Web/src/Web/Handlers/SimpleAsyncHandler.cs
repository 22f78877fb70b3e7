// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Text;
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>An asynchronous handler written as one method; the response's content type and encoding are set and its query string arguments bound first.</summary>
    public abstract class SimpleAsyncHandler : IHttpAsyncHandler
    {
        protected virtual bool IsReusable => false;
        protected virtual string ResponseContentType => "text/html";
        protected virtual Encoding ResponseContentEncoding => new UTF8Encoding(false);

        bool IHttpHandler.IsReusable => this.IsReusable;

        protected abstract Task ProcessRequestAsync(HttpContext context);

        private Task Run(HttpContext context)
        {
            context.Response.ContentType = this.ResponseContentType;
            context.Response.ContentEncoding = this.ResponseContentEncoding;
            HttpArgs.HttpArgumentProvider.InitializeArguments(this, context);
            return this.ProcessRequestAsync(context);
        }

        void IHttpHandler.ProcessRequest(HttpContext context) => RequestContextFlow.Run(() => this.Run(context)).GetAwaiter().GetResult();

        IAsyncResult IHttpAsyncHandler.BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
            => TaskAsyncResult.Begin(() => this.Run(context), cb, extraData);

        void IHttpAsyncHandler.EndProcessRequest(IAsyncResult result) => TaskAsyncResult.End(result);
    }
}
