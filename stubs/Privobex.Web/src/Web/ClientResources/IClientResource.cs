// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>A script or style a page includes, with the resources it depends on.</summary>
    public interface IClientResource
    {
        /// <summary>The key that makes two includes of one resource one.</summary>
        string GetKey(IClientResourceManager manager);
        IEnumerable<IClientResource> GetDependencies(IClientResourceManager manager);
        void Render(HtmlTextWriter writer, IClientResourceManager manager);
    }
}
