// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>A resource of kind <typeparamref name="TResource"/> whose Dependencies are included before it.</summary>
    public class DependentClientResource<TResource> : ClientResource where TResource : ClientResource, new()
    {
        public override void Render(HtmlTextWriter writer, IClientResourceManager manager)
        {
            var inner = new TResource { ResourcePath = this.ResourcePath, CharSet = this.CharSet, Assembly = this.Assembly, Name = this.Name };
            inner.Render(writer, manager);
        }
    }
}
