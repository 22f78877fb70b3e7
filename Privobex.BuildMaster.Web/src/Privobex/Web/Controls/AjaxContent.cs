/*
 * Renders a placeholder element holding loading content, plus a jQuery script that runs on
 * document ready and replaces the element's content with the response from an Ajax URL registered
 * for a request delegate. Query string arguments are appended to that URL, and a positive
 * RefreshInterval makes the script reload repeatedly.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls
{
    public class AjaxContent : ISimpleControl, IMandatoryClientIdPolicyContainer
    {
        private string ajaxUrl = null;

        string IMandatoryClientIdPolicyContainer.ID { get; set; }
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;

        public string ElementName { get; set; } = "div";

        public bool ShowLoadingContentOnRefresh { get; set; } = true;
        public ISimpleControl LoadingContent { get; set; } = new InfoBlock("Loading...") { BlockType = InfoBlockType.Warning, Solid = false };

        public virtual NameValueCollection QueryStringArguments { get; } = new NameValueCollection();

        public AjaxContent(Action<HttpContext> processRequestDelegate)
        {
            this.ajaxUrl = Ajax.GetUrl(processRequestDelegate);
        }
        public AjaxContent(Func<HttpContext, Task> processRequestAsyncDelegate)
        {
            this.ajaxUrl = Ajax.GetUrl(processRequestAsyncDelegate);
        }

        public int RefreshInterval
        {
            get;
            set;
        }

        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
        {
            var qsBuilder = new StringBuilder();

            // Each key and value is URL-encoded; the first pair gets '?' and later pairs '&', so
            // keys a=1 and b="x y" give "?a=1&b=x+y".
            if (this.QueryStringArguments?.Count > 0)
            {
                var d = '?';
                foreach (var key in this.QueryStringArguments.AllKeys)
                {
                    qsBuilder.Append($"{d}{HttpUtility.UrlEncode(key)}={HttpUtility.UrlEncode(this.QueryStringArguments[key])}");
                    d = '&';
                }
            }

            // The same ID is written as the element id and into the jQuery selector below, so the
            // script finds this element.
            var id = ((IMandatoryClientIdPolicyContainer)this).ID;

            writer.Write("<" + this.ElementName + " id=\"" + id + "\">");
            this.LoadingContent?.WriteHtml(writer);
            writer.Write("</" + this.ElementName + ">");

            writer.Write("<script type=\"text/javascript\">$(function(){");
            // The initial markup, which is the loading content, is saved in h so each call of fn
            // can restore it before loading when ShowLoadingContentOnRefresh is set.
            writer.Write("var h = $('#{0}').html();", id);
            writer.Write("var fn = function(){");
            // The completion callback schedules the next fn only after a load finishes; a
            // RefreshInterval of 5000 yields setTimeout(fn,5000), while zero or less passes null
            // and loads once.
            writer.Write(
                "$('#{0}')" + (this.ShowLoadingContentOnRefresh ? ".html(h)" : "") + ".load('{1}', [], {2});", 
                id, 
                this.ajaxUrl + qsBuilder, 
                this.RefreshInterval > 0 ? "function(){ setTimeout(fn," + RefreshInterval + ");}" : "null");
            writer.Write("}; fn();");
            writer.Write("});</script>");
        }
    }
}
