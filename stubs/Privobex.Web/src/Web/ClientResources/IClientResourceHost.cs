// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>A page (or control) that takes the resources its controls need.</summary>
    public interface IClientResourceHost
    {
        void IncludeClientResource(IClientResource resource);
    }
}
