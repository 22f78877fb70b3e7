// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web;

namespace Privobex.Web.PageFree
{
    /// <summary>A page of the library's page kinds, with the request it answers.</summary>
    public interface IPrivobexPage
    {
        HttpContext Context { get; }
    }
}
