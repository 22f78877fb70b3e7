/*
 * Subclasses implement ProcessRequestInternalAsync, and ProcessRequestAsync wraps it so that
 * failures other than thread aborts end as a status code and a plain-text message instead of
 * escaping to the host. The EnsureMethod helpers throw a 405 HandlerException, which the same
 * wrapper turns into the response.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Privobex.Diagnostics;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api
{
    /// <summary>
    /// Base for API handlers: an HttpException (HandlerException among them) turns into its status code and
    /// message as plain text, a denied privilege into 403, and any other exception into a logged 500.
    /// </summary>
    internal abstract class SharedApiHandler : HttpTaskAsyncHandler
    {
        protected abstract Task ProcessRequestInternalAsync(HttpContext context);

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            try
            {
                await ProcessRequestInternalAsync(context);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (HttpException ex)
            {
                WriteError(context, ex.GetHttpCode(), ex.Message);
            }
            catch (System.Security.SecurityException ex)
            {
                WriteError(context, 403, ex.Message);
            }
            catch (Exception ex)
            {
                // Only a generic message is sent to the client; the details go to the log.
                WriteError(context, 500, "An internal error occurred.");
                Logger.Log(MessageLevel.Error, "Unhandled exception processing " + context.Request.RawUrl, null, ex.ToString());
            }
        }

        protected static void EnsureMethod(HttpContext context, string method)
        {
            // The comparison is exact and case-sensitive, so "get" does not match "GET".
            if (context.Request.HttpMethod != method)
                throw new HandlerException(HttpStatusCode.MethodNotAllowed, $"Only {method} is supported for this URL.");
        }
        protected static void EnsureMethod(HttpContext context, string method1, string method2)
        {
            if (context.Request.HttpMethod != method1 && context.Request.HttpMethod != method2)
                throw new HandlerException(HttpStatusCode.MethodNotAllowed, $"Only {method1} or {method2} is supported for this URL.");
        }
        protected static void EnsureMethod(HttpContext context, string method1, string method2, string method3)
        {
            if (context.Request.HttpMethod != method1 && context.Request.HttpMethod != method2 && context.Request.HttpMethod != method3)
                throw new HandlerException(HttpStatusCode.MethodNotAllowed, $"Only {method1}, {method2}, or {method3} is supported for this URL.");
        }

        protected static void WriteError(HttpContext context, int statusCode, string message)
        {
            // Clearing first drops any output the failed handler had already buffered, so only the
            // error message is sent.
            context.Response.Clear();
            context.Response.StatusCode = statusCode;
            context.Response.ContentType = "text/plain";
            context.Response.Output.Write(message);
        }
    }
}
