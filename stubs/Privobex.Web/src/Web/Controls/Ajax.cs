// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls
{
    /// <summary>URLs of methods scripts call.</summary>
    public static class Ajax
    {
        /// <summary>The URL at which the method is called (arguments by name; the result as JSON).</summary>
        public static string GetUrl(Delegate method) => DynamicHttpHandling.GetJavascriptDataUrl(method);

        public static string GetUrl(ProcessRequestDelegate processRequest) => DynamicHttpHandling.GetProcessRequestDelegateUrl(processRequest);
    }
}
