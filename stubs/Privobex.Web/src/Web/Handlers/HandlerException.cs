// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Net;
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>An error that is answered with its HTTP status code and message.</summary>
    [Serializable]
    public class HandlerException : HttpException
    {
        public HandlerException(HttpStatusCode statusCode, string message)
            : base((int)statusCode, message)
        {
        }

        public HandlerException(int statusCode, string message)
            : base(statusCode, message)
        {
        }

        public HandlerException(string message)
            : base((int)HttpStatusCode.BadRequest, message)
        {
        }

        public HttpStatusCode StatusCode => (HttpStatusCode)this.GetHttpCode();
    }
}
