/*
 * An HttpException that carries an HTTP status, built from HttpStatusCode or from a raw number;
 * StatusCode reads that status back.
 */
using System.Net;
using System.Web;

namespace Privobex.Common.WebApplication.SimpleHandlers.Api
{
    internal class HandlerException : HttpException
    {
        public HandlerException(HttpStatusCode statusCode, string message) : this((int)statusCode, message)
        {
        }
        public HandlerException(int statusCode, string message) : base(statusCode, message)
        {
        }

        public int StatusCode => GetHttpCode();
    }
}
