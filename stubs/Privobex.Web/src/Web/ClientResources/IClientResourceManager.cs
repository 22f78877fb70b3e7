// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>Collects the resources of a page, dependencies first, each once.</summary>
    public interface IClientResourceManager
    {
        void IncludeClientResource(IClientResource resource);
        /// <summary>The URL (attribute-encoded) a resource path is served from.</summary>
        string ResolveResourcePath(string resourcePath);
    }
}
