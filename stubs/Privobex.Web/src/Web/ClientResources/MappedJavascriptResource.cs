// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.ClientResources
{
    /// <summary>A script of the product served under /resources/mapped/ (its path relative to the product's root namespace).</summary>
    public class MappedJavascriptResource : JavascriptResource
    {
        public override void Render(System.Web.UI.HtmlTextWriter writer, IClientResourceManager manager)
        {
            var path = this.ResourcePath ?? string.Empty;
            if (!path.StartsWith("/") && !path.StartsWith("~"))
                path = "/resources/mapped/" + path;
            WriteScriptTag(writer, manager.ResolveResourcePath(path), this.CharSet);
        }
    }
}
