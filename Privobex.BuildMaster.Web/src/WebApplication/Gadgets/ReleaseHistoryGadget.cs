/*
 * Returns an application-specific dashboard gadget control that shows the given application's
 * release history, using the saved ReleaseCount and hiding column names.
 */
using System.Web.UI;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Web.WebApplication.Gadgets
{
    [GadgetProperties("Release History", "Displays the latest specified number of releases for an application.", GadgetScope.ApplicationSpecific)]
    public sealed class ReleaseHistoryGadget : GadgetBase
    {
        /// <summary>
        /// Marked Persistent so the count is kept with the gadget's saved settings; it is passed to
        /// ReleaseHistory as stored, with no range check here.
        /// </summary>
        [Persistent]
        public int ReleaseCount { get; set; }

        /// <summary>
        /// Only valid for application-specific gadget scope, because ApplicationId.Value requires
        /// the context to carry an application id.
        /// </summary>
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            return new ReleaseHistory
            {
                ApplicationId = context.ApplicationId.Value,
                ReleaseCount = this.ReleaseCount,
                ShowColumnNames = false
            };
        }
    }
}
