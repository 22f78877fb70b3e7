/*
 * Renders a container element whose real content is fetched by a second request to the same page.
 * On a normal request it writes LoadingContent plus a script that re-requests window.location.href
 * with an ah-ajaxrenderer header. When that header is present, or there is no current request, it
 * writes the child content instead, which the script then swaps into the element.
 */
using System;
using Privobex.Internal;
using Privobex.Web;

namespace Privobex.Web.Controls
{
    public class AjaxContentRenderer : SimpleVirtualCompositeControl, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// Gets or sets the name of the HTML element to render.
        /// </summary>
        public string ElementName { get; set; } = "div";

        /// <summary>
        /// Get or sets the content to display when loading.
        /// </summary>
        public ISimpleControl LoadingContent { get; set; } = new InfoBlock("Loading...") { BlockType = InfoBlockType.Progress, Solid = false };

        public AjaxContentRenderer() 
        { 
        }
        public AjaxContentRenderer(object content)
            : base(content)
        {
        }
        public AjaxContentRenderer(params object[] content)
            : base(content)
        {
        }

        string IMandatoryClientIdPolicyContainer.ID { get; set; }
        /// <summary>
        /// The ID is always required because the script finds the element by it.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public int RefreshInterval { get; set; }

        /// <summary>
        /// Writes the HTML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            // A missing HttpContext or request counts as the AJAX pass, so the real content is
            // rendered.
            bool ajax = System.Web.HttpContext.Current?.Request == null || !string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Headers?["ah-ajaxrenderer"]);

            var id = ((IMandatoryClientIdPolicyContainer)this).ID;
            
            writer.Write("<" + this.ElementName + " id=\"" + id + "\">");
            if (ajax)
                base.WriteHtml(writer);
            else
                this.LoadingContent?.WriteHtml(writer);
            writer.Write("</" + this.ElementName + ">");

            if (!ajax)
            {
                writer.Write("<script type=\"text/javascript\">$(function(){");
                writer.Write("var cache, fn = function(){");
                writer.Write("$.ajax({");
                writer.Write("url: window.location.href,");
                writer.Write("headers: { 'ah-ajaxrenderer': 'true', 'inedojq-partialrender': '" + id + "' },");
                writer.Write("}).done(");
                writer.Write("function(h){");
                // The cache comparison skips replacing the element when a refresh returns the same
                // HTML as the last one.
                writer.Write("if (cache != h) $('#" + id + "').html(h);");
                writer.Write("cache = h;");
                // With RefreshInterval 5000 the script reruns fn 5 seconds after each response; at
                // 0 or below it loads only once.
                if (this.RefreshInterval > 0)
                    writer.Write("setTimeout(fn," + this.RefreshInterval + ");");
                writer.Write("}");
                writer.Write(");");
                writer.Write("};");
                writer.Write("fn();");
                writer.Write("});</script>");
            }
        }
    }
}
