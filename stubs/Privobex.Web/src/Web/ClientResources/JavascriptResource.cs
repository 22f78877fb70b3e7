// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>A script, loaded with a &lt;script src&gt; tag.</summary>
    public class JavascriptResource : ClientResource
    {
        public JavascriptResource()
        {
        }

        public JavascriptResource(string resourcePath, params IClientResource[] dependencies)
            : base(resourcePath, dependencies)
        {
        }

        public JavascriptResource(Assembly assembly, string resourcePath, params IClientResource[] dependencies)
            : base(assembly, resourcePath, dependencies)
        {
        }

        public override void Render(HtmlTextWriter writer, IClientResourceManager manager)
            => WriteScriptTag(writer, manager.ResolveResourcePath(this.ResourcePath), this.CharSet);

        internal static void WriteScriptTag(HtmlTextWriter writer, string url, string charSet)
        {
            writer.Write("<script type=\"text/javascript\" src=\"");
            writer.Write(url);
            writer.Write('"');
            if (!string.IsNullOrEmpty(charSet))
                writer.Write(" charset=\"" + System.Web.HttpUtility.HtmlAttributeEncode(charSet) + "\"");
            writer.WriteLine("></script>");
        }
    }
}
