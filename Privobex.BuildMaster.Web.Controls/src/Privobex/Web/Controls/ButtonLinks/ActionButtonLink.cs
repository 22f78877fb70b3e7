/*
 * Renders a button link whose click goes to its directive's URL through a client script instead of
 * plain navigation. The script can ask for confirmation first and afterwards refresh the page or
 * re-render one region. The constructor hooks PreRender to register the script and fix the element
 * ID, and AddAttributesToRender writes the href and onclick from the directive.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Web.Handlers;
using System.Security.Principal;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Web.Controls.Layout;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Auditing;

namespace Privobex.Web.Controls.ButtonLinks
{
    /// <summary>
    /// Renders a link control used to call the server and update a control via AJAX... JavaScript must be enabled.
    /// </summary>
    public sealed class ActionButtonLink : ButtonLink
    {
        /// <summary>
        /// Initializes a new instance of the ActionButtonLink class.
        /// </summary>
        public ActionButtonLink()
        {
            this.PreRender += (s, e) =>
            {
                this.IncludeClientResourceInPage(Privobex.BuildMaster.Web.Controls.ClientScripting.ClientScripts.inedobm_actionhyperlink);
                base.EnsureID();
            };
        }

        /// <summary>
        /// Chains to the parameterless constructor so the PreRender hook is registered, then adds
        /// each content item in order.
        /// </summary>
        public ActionButtonLink(ActionHandlerDirective actionHandler, params object[] content)
            : this()
        {
            this.ActionHandler = actionHandler;
            foreach (var item in content)
                this.Add(item);
        }

        public PartialRenderDirective UpdateOnClose { get; set; }
        public ActionHandlerDirective ActionHandler { get; set; }
        public string ConfirmationMessage { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Any onclick set elsewhere is removed so the handler built below is the only one
            // written.
            base.Attributes.Remove("onclick");
            if (ActionHandler != null)
                base.Href = ActionHandler.GetNavigateUrl();
            base.AddAttributesToRender(writer);

            if (ActionHandler == null)
                return;

            // With no UpdateOnClose, the options are refreshOnClose:true or empty, depending on
            // RefreshOnClose. Otherwise a partialrender object carries the selector and header
            // args, which are Data or, through CoalesceStr, the target's ID. These values are
            // HTML-encoded because they sit inside an attribute, and return false stops the
            // browser from following the href.
            string script =
                Privobex.BuildMaster.Util.ConcatNE(new object[] { "if (confirm('", Privobex.BuildMaster.Util.JavaScript.JsonEncode(this.ConfirmationMessage, true), "')) " }) +
                "$.inedobm_actionhyperlink(this.href,{" +
                (this.UpdateOnClose == null ? (this.RefreshOnClose ? "refreshOnClose:true" : "") :
                "partialrender:{" +
                "selector:'" + HttpUtility.HtmlEncode(Privobex.BuildMaster.Util.JavaScript.JsonEncode(this.UpdateOnClose.GetSelector(), true)) + "'," +
                "headerArgs:'" + HttpUtility.HtmlEncode(Privobex.BuildMaster.Util.JavaScript.JsonEncode(Privobex.BuildMaster.Util.CoalesceStr<string, string>(this.UpdateOnClose.Data, this.UpdateOnClose.Target.ID), true)) + "'" +
                "}") +
                "});return false;";

            writer.AddAttribute(HtmlTextWriterAttribute.Onclick, script);
        }
    }
}
