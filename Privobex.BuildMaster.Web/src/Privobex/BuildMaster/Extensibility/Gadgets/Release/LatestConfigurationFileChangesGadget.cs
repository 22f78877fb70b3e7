/*
 * Registers a release-scoped gadget whose full-size control is an empty literal, so it shows no
 * content.
 */
using System.Web.UI;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    [GadgetProperties("Latest Configuration File Changes", "Displays the configuration file changes for the release.", GadgetScope.Release)]
    public sealed class LatestConfigurationFileChangesGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            return new LiteralControl();
        }
    }
}
