/*
 * Pairs a request handler with query arguments and builds the URL to navigate to; when
 * AsyncActionHandler is set, it is used in place of ActionHandler.
 */
namespace Privobex.Web.Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using Privobex.Web.Handlers;

    public sealed partial class ActionHandlerDirective
    {
        public ActionHandlerDirective()
        {
            this.Arguments = new Dictionary<string, string>();
        }

        public ProcessRequestDelegate ActionHandler { get; set; }
        public Dictionary<string, string> Arguments { get; private set; }

        public string GetNavigateUrl()
        {
            // Each pair is URL-encoded as key=value& and the last '&' is trimmed, so {a:"1", b:"x
            // y"} gives "?a=1&b=x+y"; with no arguments the URL still ends in "?".
            return (this.AsyncActionHandler != null ? DynamicHttpHandling.GetProcessRequestDelegateUrl(this.AsyncActionHandler) : DynamicHttpHandling.GetProcessRequestDelegateUrl(this.ActionHandler)) +
                this.Arguments.Aggregate(
                    "?",
                    (qs,kvp) => qs + System.Web.HttpUtility.UrlEncode(kvp.Key) + "=" + System.Web.HttpUtility.UrlEncode(kvp.Value) + "&",
                    qs => qs.TrimEnd('&'));
        }
    }
}
