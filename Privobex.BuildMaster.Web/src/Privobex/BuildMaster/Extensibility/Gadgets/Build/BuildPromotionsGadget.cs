/*
 * Registers a gadget for build and release scopes whose full-size control renders only a fixed
 * HTML comment, so it shows nothing visible.
 */
using System.Web.UI;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    [GadgetProperties("Build Promotions", "Details the promotions that have occurred.", GadgetScope.Build | GadgetScope.Release)]
    public sealed class BuildPromotionsGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            return new LiteralControl("<!-- jalvoria1k -->");
        }
    }
}
