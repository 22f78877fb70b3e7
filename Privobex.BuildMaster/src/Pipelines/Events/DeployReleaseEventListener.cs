/*
 * Settles the triggering build's outcome when the event fires: Reject chooses between the reject
 * and deploy database calls, and the description text follows the same flag.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Set Build as Deployed or Rejected")]
[Description("Marks this build as either deployed or rejected.")]
public sealed class DeployReleaseEventListener : PipelineEventListener
{
    public bool Reject { get; set; }

    public string? Comments { get; set; }

    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(new RichDescription("Set status to ", new Hilite(this.Reject ? "Rejected" : "Deployed")), new RichDescription("Marks this build " + (this.Reject ? "as rejected." : "and release as deployed.")));

    /// <summary>
    /// Comments reach the database only on the reject path; deploying takes the build id alone.
    /// </summary>
    public override Task EventOccurredAsync(PipelineEventInfo info) => this.Reject ? info.Db.Builds_RejectBuildAsync(info.BuildInfo.Build_Id, this.Comments) : info.Db.Builds_DeployBuildAsync(info.BuildInfo.Build_Id);
}
