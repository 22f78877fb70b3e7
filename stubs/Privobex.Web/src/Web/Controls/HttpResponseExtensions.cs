// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Controls
{
    /// <summary>Helpers on System.Web responses.</summary>
    public static class HttpResponseExtensions
    {
        /// <summary>Redirects (302) and ends the request without running the rest of the page.</summary>
        public static void RedirectAndCompleteRequest(this HttpResponse response, string url)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));
            response.Redirect(url, false);
            HttpContext.Current?.ApplicationInstance?.CompleteRequest();
        }

        /// <summary>Redirects (301) and ends the request without running the rest of the page.</summary>
        public static void RedirectPermanentAndCompleteRequest(this HttpResponse response, string url)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));
            response.RedirectPermanent(url, false);
            HttpContext.Current?.ApplicationInstance?.CompleteRequest();
        }
    }
}
