// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Text;
using System.Web;
using Privobex.Web.Controls;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// A handler written as one method: the response's content type and encoding are set, then
    /// <see cref="ProcessRequest"/> runs; an error goes to <see cref="ProcessError"/>.
    /// </summary>
    public abstract class SimpleHandler : IHttpHandler, IHttpHandlerFactory
    {
        protected virtual bool IsReusable => false;
        protected virtual string ResponseContentType => "text/html";
        protected virtual Encoding ResponseContentEncoding => new UTF8Encoding(false);

        bool IHttpHandler.IsReusable => this.IsReusable;

        /// <summary>The navigation bar a page of this handler shows (none by default).</summary>
        public virtual ISimpleControl GetNavigationBar() => null;

        protected abstract void ProcessRequest(HttpContext context);

        /// <summary>Handles an error of <see cref="ProcessRequest"/>; by default it is thrown on.</summary>
        protected virtual void ProcessError(HttpContext context, Exception ex)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex).Throw();
        }

        void IHttpHandler.ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = this.ResponseContentType;
            context.Response.ContentEncoding = this.ResponseContentEncoding;
            try
            {
                this.ProcessRequest(context);
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.ProcessError(context, ex);
            }
        }

        IHttpHandler IHttpHandlerFactory.GetHandler(HttpContext context, string requestType, string url, string pathTranslated) => this;

        void IHttpHandlerFactory.ReleaseHandler(IHttpHandler handler) => this.ReleaseHandler(handler);

        protected virtual void ReleaseHandler(IHttpHandler handler)
        {
        }
    }
}
