using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Privobex.Internal;
using Privobex.Web.Handlers;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// Implements AJAX rendering of an element.
    /// </summary>
    public class AjaxDelegateRenderer : ISimpleControl, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// The URL that handles the request.
        /// </summary>
        private string ajaxUrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="AjaxDelegateRenderer"/> class.
        /// </summary>
        /// <param name="processRequestDelegate">The delegate.</param>
        public AjaxDelegateRenderer(Action<System.Web.HttpContext> processRequestDelegate)
        {
            this.ajaxUrl = Ajax.GetUrl(processRequestDelegate);

        }

        public AjaxDelegateRenderer(Func<System.Web.HttpContext, System.Threading.Tasks.Task> processRequestAsyncDelegate)
        {
            this.ajaxUrl = Ajax.GetUrl(processRequestAsyncDelegate);
        }

        /// <summary>
        /// Gets or sets the name of the HTML element to render.
        /// </summary>
        public string ElementName { get; set; } = "div";

        /// <summary>
        /// If refreshing, gets or sets a value indicating whether to show loading content.
        /// </summary>
        public bool ShowLoadingContentOnRefresh { get; set; } = true;

        /// <summary>
        /// Get or sets the content to display when loading.
        /// </summary>
        public ISimpleControl LoadingContent { get; set; } = new InfoBlock("Loading...") { BlockType = InfoBlockType.Progress, Solid = false };

        /// <summary>
        /// Additional tag attributes to use in the GET request.
        /// </summary>
        public virtual NameValueCollection QueryStringArguments { get; } = new NameValueCollection();

        /// <summary>
        /// The id is set from outside; IsIdRequired is always true so the script's selectors have a
        /// target.
        /// </summary>
        string IMandatoryClientIdPolicyContainer.ID { get; set; }
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;


        public int RefreshInterval { get; set; }

        /// <summary>
        /// Writes the HTML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
        {
            // The query string is built once and appended to the AJAX URL; with no arguments it
            // stays empty.
            StringBuilder sb = new StringBuilder();
            if (this.QueryStringArguments?.Count > 0)
            {
                char firstChar = '?';
                // The first key gets '?' and later ones '&', giving e.g. "?a=1&b=2"; both key and
                // value are URL-encoded.
                foreach (var argname in this.QueryStringArguments.AllKeys)
                {
                    sb.Append(string.Format("{0}{1}={2}", firstChar, System.Web.HttpUtility.UrlEncode(argname), System.Web.HttpUtility.UrlEncode(this.QueryStringArguments[argname])));
                    firstChar = '&';
                }
            }

            string id = ((IMandatoryClientIdPolicyContainer)this).ID;

            // The element starts out holding the loading content, which the script reads back
            // below.
            writer.Write("<"+this.ElementName+" id=\"" + id + "\">");
            this.LoadingContent?.WriteHtml(writer);
            writer.Write("</"+this.ElementName+">");

            writer.Write("<script type=\"text/javascript\">$(function(){");
            // The initial loading markup is captured before the first load replaces it, so later
            // refreshes can show it again.
            writer.Write("var h = $('#{0}').html();", id);

            writer.Write("var fn = function(){");
            // The fn passed as the completion callback reschedules itself after each load, so
            // refreshes never overlap; with RefreshInterval 0 or less the content loads just once.
            writer.Write(
                "$('#{0}')" + (this.ShowLoadingContentOnRefresh ?".html(h)" : "") + ".load('{1}', [], {2});",
                id,
                this.ajaxUrl + sb,
                this.RefreshInterval > 0 ? ("function(){ setTimeout(fn," + this.RefreshInterval + ");}") : "null");
            writer.Write("}; fn();");

            writer.Write("});</script>");
        }
    }
}
