using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Cancel Other Releases")]
[Description("Sets lower-sequenced, active builds and releases to a canceled status.")]
public sealed class CancelReleasesEventListener : PipelineEventListener
{
    public override ExtendedRichDescription GetDescription() => new(
        new RichDescription("Cancel other releases"),
        new RichDescription("Sets lower-sequenced, active builds and releases to a canceled status.")
    );

    public override async Task EventOccurredAsync(PipelineEventInfo info)
    {
        // Builds that have no release have nothing to compare against, so nothing is canceled.
        if (!info.BuildInfo.Release_Id.HasValue) return;

        // get all lower-sequenced active releases and set them to canceled
        var activeReleases = (await info.Db.Releases_GetReleasesSlimAsync(info.BuildInfo.Application_Id, ReleaseStatus_Name: "Active") // this data layer names the parameter after its column
                .ConfigureAwait(false))
                .Where(r => r.Release_Sequence < info.BuildInfo.Release_Sequence);

        foreach (var release in activeReleases)
        {
            await info.Db.Releases_CancelReleaseAsync(release.Application_Id, release.Release_Number, null).ConfigureAwait(false); // this data layer also takes a reason
        }
    }
}
