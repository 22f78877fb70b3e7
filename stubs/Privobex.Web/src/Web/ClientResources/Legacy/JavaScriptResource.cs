// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>(Kept in Legacy/ beside JavascriptResource.cs, whose name differs only in case.) The older spelling of a script resource, filled by object initializers (ResourcePath, CompatibleVersions, Dependencies).</summary>
    public class JavaScriptResource : ClientResource
    {
        public override void Render(HtmlTextWriter writer, IClientResourceManager manager)
            => JavascriptResource.WriteScriptTag(writer, manager.ResolveResourcePath(this.ResourcePath), this.CharSet);
    }
}
