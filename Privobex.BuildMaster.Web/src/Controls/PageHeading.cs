/*
 * Renders a heading element followed by a descriptive div, using the HeadingTag enum member both
 * for the tag name and for the div's class. Render wraps the ASP.NET writer in a
 * SlimHtmlTextWriter that keeps its indent, then hands off to WriteHtml.
 */
using System.Web.UI;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.Controls
{
    internal sealed class PageHeading : Element
    {
        public PageHeading()
            : base("uninclused")
        {
        }

        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// An unset HeadingTag is H1, the enum's zero value.
        /// </summary>
        public HtmlHeading HeadingTag { get; set; }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.WriteStartTag(this.HeadingTag.ToString().ToLowerInvariant());
            writer.WriteEncodedText(this.Title ?? string.Empty);
            writer.WriteEndTag();

            writer.WriteStartTag("div");
            // The class keeps the enum's casing: H2 gives the tag "h2", lowercased above, but the
            // class "subH2".
            writer.WriteAttribute("class", "sub" + this.HeadingTag.ToString());
            writer.WriteEncodedText(this.Description ?? string.Empty);
            writer.WriteEndTag();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            using(var sw = new SlimHtmlTextWriter(writer, writer.Indent))
                this.WriteHtml(sw);
        }

        public enum HtmlHeading
        {
            H1,
            H2,
            H3,
            H4,
            H5,
            H6
        }
    }
}
