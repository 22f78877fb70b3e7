// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Web.UI;

namespace Privobex.Web.ClientResources
{
    /// <summary>A knockout template (.html), written into the page inside a &lt;script type="text/html"&gt; tag.</summary>
    public class KnockoutTemplateResource : ClientResource
    {
        public KnockoutTemplateResource(Assembly assembly, string resourcePath, params IClientResource[] dependencies)
            : base(assembly, resourcePath, dependencies)
        {
        }

        public override void Render(HtmlTextWriter writer, IClientResourceManager manager)
        {
            using var stream = this.Open(manager);
            if (stream == null)
                return;
            using var reader = new StreamReader(stream);
            writer.Write("<script type=\"text/html\" id=\"");
            writer.Write(Path.GetFileNameWithoutExtension(this.ResourcePath));
            writer.Write("\">");
            writer.Write(reader.ReadToEnd());
            writer.WriteLine("</script>");
        }
    }
}
