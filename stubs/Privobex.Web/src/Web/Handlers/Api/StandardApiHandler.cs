// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Net;
using System.Web;
using Privobex.Diagnostics;

namespace Privobex.Web.Handlers.Api
{
    /// <summary>
    /// An API endpoint: errors become plain-text replies (a <see cref="HttpException"/> or
    /// <see cref="HandlerException"/> with its own status code, a denied privilege (<see cref="System.Security.SecurityException"/>)
    /// 403, anything else 500 and logged).
    /// </summary>
    public abstract class StandardApiHandler : HttpTaskAsyncHandler
    {
        public override bool IsReusable => false;

        protected abstract Task ProcessRequestInternalAsync(HttpContext context);

        public sealed override async Task ProcessRequestAsync(HttpContext context)
        {
            try
            {
                await this.ProcessRequestInternalAsync(context).ConfigureAwait(true);
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (HttpException ex)
            {
                WriteError(context, ex.GetHttpCode(), ex.Message);
            }
            catch (System.Security.SecurityException ex)
            {
                WriteError(context, (int)HttpStatusCode.Forbidden, ex.Message);
            }
            catch (Exception ex)
            {
                Logger.Log(MessageLevel.Error, "Unhandled exception processing " + context.Request.RawUrl, null, ex.ToString());
                WriteError(context, (int)HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>Refuses (405) a request whose HTTP method is not one of those given.</summary>
        public static void EnsureMethod(HttpContext context, params string[] methods)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            var method = context.Request.HttpMethod;
            if (methods.Any(m => string.Equals(m, method, StringComparison.OrdinalIgnoreCase)))
                return;
            var allowed = methods.Length switch
            {
                1 => methods[0],
                2 => methods[0] + " or " + methods[1],
                _ => string.Join(", ", methods.Take(methods.Length - 1)) + ", or " + methods[methods.Length - 1]
            };
            throw new HandlerException(HttpStatusCode.MethodNotAllowed, "Only " + allowed + " is supported for this URL.");
        }

        protected static void WriteError(HttpContext context, int statusCode, string message)
        {
            var response = context.Response;
            response.Clear();
            response.StatusCode = statusCode;
            response.ContentType = "text/plain";
            response.Write(message);
        }
    }
}
