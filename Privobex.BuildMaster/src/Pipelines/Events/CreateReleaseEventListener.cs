/*
 * Creates the application's next release when a pipeline event fires for a build that belongs to a
 * release. EventOccurredAsync loads the build's application and derives the new number from the
 * build's release number with the application's numbering scheme. If a release with that number
 * already exists it stops; otherwise it creates the release under the build's pipeline.
 * GetDescription words the UI text from the three configurable properties.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Create New Release")]
[Description("Creates a new release by incrementing the last number of the current release")]
public sealed class CreateReleaseEventListener : PipelineEventListener
{
    public string? ApplicationName { get; set; }

    public string? NewReleasePipeline { get; set; }

    public string? NewReleaseNumberPattern { get; set; }

    public override ExtendedRichDescription GetDescription()
    {
        var longDescription = new RichDescription();
        // With no pattern set, the description falls back to a generic phrase and leaves out the
        // application and pipeline.
        if (string.IsNullOrEmpty(this.NewReleaseNumberPattern))
        {
            longDescription.AppendContent("based on current release");
        }
        else
        {
            // The application prefix is optional and is added only when a name is set.
            if (!string.IsNullOrEmpty(this.ApplicationName))
                longDescription.AppendContent("in application  ", new ApplicationHilite(this.ApplicationName));
            longDescription.AppendContent(" using pipeline ", new Hilite(this.NewReleasePipeline), " based on pattern ", new Hilite(this.NewReleaseNumberPattern));
        }
        return new ExtendedRichDescription(new RichDescription("Create New Release"), longDescription);
    }

    public override async Task EventOccurredAsync(PipelineEventInfo info)
    {
        // Builds that are not attached to a release have no number to derive from, so the event is
        // ignored.
        if (!info.BuildInfo.Release_Id.HasValue)
            return;
        Applications_Extended application = await info.Db.Applications_GetApplicationAsync(info.BuildInfo.Application_Id, null).ConfigureAwait(false);
        // A missing application also ends the event quietly rather than throwing.
        if (application == null)
            return;
        var buildNumber = API.Releases.GetNextReleaseNumber(info.BuildInfo.Release_Number, application.ReleaseNumber_Scheme_Name);
        // This guard keeps a repeated event from trying to create a second release with the same
        // number.
        if (await info.Db.Releases_GetReleaseSlimAsync(info.BuildInfo.Application_Id, buildNumber).ConfigureAwait(false) != null)
            return;
        await info.Db.Releases_GetReleaseSlimByIdAsync(info.BuildInfo.Release_Id).ConfigureAwait(false);
        API.Releases.CreateRelease(application.Application_Id, info.BuildInfo.Pipeline_Name, buildNumber, null, null, null, info.Db);
    }
}
