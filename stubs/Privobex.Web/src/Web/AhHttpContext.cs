// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web
{
    /// <summary>The HTTP context of the current request (null outside one).</summary>
    public static class AhHttpContext
    {
        public static HttpContext Current => HttpContext.Current;
    }
}
