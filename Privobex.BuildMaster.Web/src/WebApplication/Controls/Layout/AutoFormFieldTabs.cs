/*
 * Renders an underlined tab list followed directly by an inline script that calls
 * AutoFormFieldTabs.Init with a selector for the list's client ID. Both rendering paths, the slim
 * writer and the standard HtmlTextWriter, emit the same script. The list declares jQuery, needed
 * by the $(function) wrapper, together with its side-by-side script resource.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.SideBySide;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Layout
{
    internal sealed class AutoFormFieldTabs : Ul
    {
        public AutoFormFieldTabs()
        {
            // Required so that ClientID exists for the selector the script receives.
            this.IsIdRequired = true;
            this.Classes.Add("tabs");
            this.Classes.Add("underlined");
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            return new ClientResource[]
            {
                PrivobexLibCR.jquery,
                this.GetSideBySideJavaScriptResource()
            };
        }
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);
            this.WriteJavaScript(writer);
        }
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            this.WriteJavaScript(writer);
        }

        private void WriteJavaScript(TextWriter writer)
        {
            writer.Write("<script type=\"text/javascript\">$(function(){AutoFormFieldTabs.Init(");
            PrivobexLib.Util.JavaScript.WriteJson(writer, new { selector = "#" + this.ClientID });
            writer.Write(");});</script>");
        }
    }
}
