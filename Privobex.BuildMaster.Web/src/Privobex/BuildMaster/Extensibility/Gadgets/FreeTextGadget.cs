/*
 * Renders the persisted Text as one div for a gadget, as raw markup when AllowHtml is set and
 * HTML-encoded otherwise.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    [GadgetProperties("Free Text", "Displays a block of text or HTML.", GadgetScope.Application | GadgetScope.ApplicationGroup | GadgetScope.Master | GadgetScope.Release)]
    public sealed class FreeTextGadget : GadgetBase
    {
        [Persistent]
        public bool AllowHtml { get; set; }
        [Persistent]
        public string Text { get; set; }

        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            var div = new HtmlGenericControl("div");
            // A null Text yields an empty div instead of assigning null to the div's content.
            var text = this.Text ?? string.Empty;

            // InnerText encodes the text, so "<b>" shows literally unless AllowHtml is true.
            if (this.AllowHtml)
                div.InnerHtml = text;
            else
                div.InnerText = text;

            return div;
        }
    }
}
