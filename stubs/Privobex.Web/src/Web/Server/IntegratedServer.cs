// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Server
{
    /// <summary>The product's integrated web server, as a request tells it.</summary>
    public static class IntegratedServer
    {
        /// <summary>
        /// Whether the request came through the integrated web server, which names itself in the
        /// SERVER_SOFTWARE variable.
        /// </summary>
        public static bool IsUsingIntegratedServer(HttpRequest request)
            => (request?.ServerVariables["SERVER_SOFTWARE"] ?? string.Empty).StartsWith("Privobex-IWS", StringComparison.OrdinalIgnoreCase);
    }
}
