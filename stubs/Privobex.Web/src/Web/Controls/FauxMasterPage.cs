// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// An HTML layout with named holes, <c>{{Name}}</c>, filled from a model's properties when rendered (a control is
    /// rendered into its hole, other values written as they are). The layout is an embedded .html resource; when the
    /// resource is absent a plain HTML page with Title, HeadContent and MainContent holes stands in.
    /// </summary>
    public sealed class FauxMasterPage
    {
        private const string DefaultTemplate = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\" /><title>{{Title}}</title>{{HeadContent}}</head><body>{{MainContent}}</body></html>";
        private static readonly Regex Hole = new Regex(@"\{\{\s*(?<name>[A-Za-z_][A-Za-z0-9_]*)\s*\}\}", RegexOptions.Compiled);
        private readonly string template;

        public FauxMasterPage(string template)
        {
            this.template = template ?? throw new ArgumentNullException(nameof(template));
        }

        public static FauxMasterPage LoadResource(Assembly assembly, string resourceName)
        {
            var name = assembly?.GetManifestResourceNames().FirstOrDefault(n => n.Equals(resourceName, StringComparison.OrdinalIgnoreCase) || n.EndsWith("." + resourceName, StringComparison.OrdinalIgnoreCase));
            if (name == null)
                return new FauxMasterPage(DefaultTemplate);
            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                return new FauxMasterPage(reader.ReadToEnd());
        }

        public void Render(HtmlTextWriter writer, object model) => this.Render(writer, model, null);

        /// <summary>Fills each hole from the model, or from the additional values when the model has no such property.</summary>
        public void Render(HtmlTextWriter writer, object model, object additional)
        {
            int position = 0;
            foreach (Match m in Hole.Matches(this.template))
            {
                writer.Write(this.template.Substring(position, m.Index - position));
                position = m.Index + m.Length;
                var name = m.Groups["name"].Value;
                var property = model?.GetType().GetProperty(name);
                var value = property != null ? property.GetValue(model) : additional?.GetType().GetProperty(name)?.GetValue(additional);
                switch (value)
                {
                    case null:
                        break;
                    case Action<HtmlTextWriter> write:
                        write(writer);
                        break;
                    case Control c:
                        c.RenderControl(writer);
                        break;
                    case ISimpleControl s:
                        using (var slim = new SlimHtmlTextWriter(writer, writer.Indent))
                            s.WriteHtml(slim);
                        break;
                    case object o:
                        writer.Write(o.ToString());
                        break;
                }
            }
            writer.Write(this.template.Substring(position));
        }
    }
}
