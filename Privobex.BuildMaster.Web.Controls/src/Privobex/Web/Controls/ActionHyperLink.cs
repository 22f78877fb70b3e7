using System.Collections.Generic;
using System.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// A link that calls a server method (its <see cref="ActionHandler"/>) through AJAX, after an optional
    /// confirmation, and then renders part of the page again (<see cref="UpdateOnClose"/>) or reloads it
    /// (<see cref="RefreshOnClose"/>). JavaScript must be enabled.
    /// </summary>
    public class ActionHyperLink : A
    {
        public ActionHyperLink()
        {
        }

        public ActionHyperLink(ActionHandlerDirective actionHandler, params object[] content)
            : base(content)
        {
            this.ActionHandler = actionHandler;
        }

        public ActionHandlerDirective ActionHandler { get; set; }
        public PartialRenderDirective UpdateOnClose { get; set; }
        public bool RefreshOnClose { get; set; }
        public string RedirectToOnClose { get; set; }
        public string ConfirmationMessage { get; set; }

        public string CssClass
        {
            get => this.Class;
            set => this.Class = value;
        }

        public string ToolTip
        {
            get => this.Attributes["title"];
            set => this.Attributes["title"] = value;
        }

        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return Privobex.BuildMaster.Web.Controls.ClientScripting.ClientScripts.inedobm_actionhyperlink;
        }

        protected override void Initialize()
        {
            base.Initialize();
            this.EnsureID();
            if (this.ActionHandler == null)
                return;

            this.Href = this.ActionHandler.GetNavigateUrl();

            var options = new List<string>();
            if (this.UpdateOnClose != null)
            {
                options.Add(
                    "partialrender:{selector:" + HttpUtility.JavaScriptStringEncode(this.UpdateOnClose.GetSelector(), true) +
                    ",headerArgs:" + HttpUtility.JavaScriptStringEncode(this.UpdateOnClose.Data ?? this.UpdateOnClose.Target?.ID, true) + "}");
            }
            if (this.RefreshOnClose)
                options.Add("refreshOnClose:true");
            if (!string.IsNullOrEmpty(this.RedirectToOnClose))
                options.Add("redirectOnClose:" + HttpUtility.JavaScriptStringEncode(this.RedirectToOnClose, true));

            // With a confirmation message the call runs only if the user confirms; "return false" keeps
            // the browser from also following the href.
            var call = "$.inedobm_actionhyperlink(this.href,{" + string.Join(",", options) + "});";
            this.Attributes["onclick"] = (string.IsNullOrEmpty(this.ConfirmationMessage) ? call : "if (confirm(" + HttpUtility.JavaScriptStringEncode(this.ConfirmationMessage, true) + ")) " + call) + "return false;";
        }
    }
}
