// Replacement for the maker's Privobex.Web library: only the members this product calls.
using Privobex.Web.ClientResources;

namespace Privobex.Web.Controls
{
    /// <summary>A simple control that needs scripts or styles in the page.</summary>
    public interface ISimpleClientResourceConsumer
    {
        IEnumerable<ClientResource> GetClientResources();
    }
}
