// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>A page of the older kind that takes scripts and styles for its controls.</summary>
    public interface IClientResourceManagerHost
    {
        void IncludeClientResource(IClientResource resource);
        void IncludeScript(IClientResource script);
    }
}
