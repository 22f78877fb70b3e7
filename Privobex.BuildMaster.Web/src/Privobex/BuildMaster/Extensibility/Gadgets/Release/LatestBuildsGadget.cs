/*
 * Shows a build history list for an application, or for one release when the context has a release
 * number, with the persisted count and status settings passed to the BuildHistory control.
 */
using System;
using System.Web.UI;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Release
{
    [GadgetProperties("Latest Builds", "Displays the latest specified number of builds for a release.", GadgetScope.Application | GadgetScope.Release)]
    public sealed class LatestBuildsGadget : GadgetBase
    {
        [Persistent]
        public int BuildsCount { get; set; }

        [Persistent]
        public string BuildStatus { get; set; }

        /// <summary>
        /// The release column appears only without a release number, where builds from several
        /// releases mix; a count of 0 and an empty status go through NullIf.
        /// </summary>
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            return new BuildHistory
            {
                ApplicationId = context.ApplicationId.Value,
                BuildCount = BuildsCount.NullIf(0),
                ReleaseNumber = context.ReleaseNumber,
                ShowReleaseColumn = context.ReleaseNumber == null,
                ShowColumnNames = false,
                BuildStatus = BuildStatus.NullIf(String.Empty),
            };
        }
    }
}
