// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>A method that answers a request on its own (reached by the URL <see cref="DynamicHttpHandling"/> gives it).</summary>
    public delegate void ProcessRequestDelegate(HttpContext context);
}
