// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>A style sheet, loaded with a &lt;link rel="stylesheet"&gt; tag.</summary>
    public class StylesheetResource : ClientResource
    {
        public StylesheetResource()
        {
        }

        public StylesheetResource(string resourcePath, params IClientResource[] dependencies)
            : base(resourcePath, dependencies)
        {
        }

        public StylesheetResource(Assembly assembly, string resourcePath, params IClientResource[] dependencies)
            : base(assembly, resourcePath, dependencies)
        {
        }

        public override void Render(HtmlTextWriter writer, IClientResourceManager manager)
            => WriteLinkTag(writer, manager.ResolveResourcePath(this.ResourcePath));

        internal static void WriteLinkTag(HtmlTextWriter writer, string url)
        {
            writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"");
            writer.Write(url);
            writer.WriteLine("\" />");
        }
    }
}
