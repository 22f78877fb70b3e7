using System;
using System.Web;
using System.Web.UI;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web.WebApplication.PageFree
{
    /// <summary>
    /// A block whose content is the response of a server delegate, fetched after the page loads
    /// and, with a <see cref="RefreshInterval"/>, fetched again that many milliseconds after each
    /// response. Until the first response it shows its own inner HTML.
    /// </summary>
    internal sealed class AjaxBlock : Element
    {
        private readonly ProcessRequestDelegate processRequest;

        public AjaxBlock(ProcessRequestDelegate processRequest)
            : base("div")
        {
            this.processRequest = processRequest ?? throw new ArgumentNullException(nameof(processRequest));
            this.IsIdRequired = true;
        }

        /// <summary>Milliseconds between a response and the next request; 0 loads the content once.</summary>
        public int RefreshInterval { get; set; }

        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            base.WriteHtml(writer);
            if (this.Visible)
                writer.Write(this.GetScript());
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            writer.Write(this.GetScript());
        }

        private string GetScript()
        {
            return "<script type=\"text/javascript\">(function(){"
                + "var id=" + HttpUtility.JavaScriptStringEncode(this.ClientID, true) + ",url=" + HttpUtility.JavaScriptStringEncode(Ajax.GetUrl(this.processRequest), true) + ",interval=" + Math.Max(0, this.RefreshInterval) + ";"
                + "function load(){var r=new XMLHttpRequest();r.open('GET',url,true);"
                + "r.onreadystatechange=function(){if(r.readyState!==4)return;var b=document.getElementById(id);if(b&&r.status===200)b.innerHTML=r.responseText;if(interval>0)setTimeout(load,interval);};"
                + "r.send();}"
                + "if(document.readyState==='loading')document.addEventListener('DOMContentLoaded',load);else load();"
                + "})();</script>";
        }
    }
}
