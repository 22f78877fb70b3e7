/*
 * Changes the status of issues picked by the resolved issue tracker project. The base class picks
 * and checks the project. This override builds a variable context from the build's application,
 * release and build ids, uses it to create the project's query filter, and asks the project to
 * move the matching issues from FromStatus to ToStatus with an optional comment.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.Documentation;
using Privobex.Extensibility.IssueTrackers;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Change Issue Statuses")]
[Description("Updates the status field (e.g. setting to Closed) for issues in the current release.")]
public sealed class TransitionIssuesEventListener : IssueTrackerProjectEventListener
{
    public string? FromStatus { get; set; }

    public string? ToStatus { get; set; }

    public string? Comment { get; set; }

    public override ExtendedRichDescription GetDescription()
    {
        // Empty parts drop out; for example FromStatus "Open", ToStatus "Closed" and no resource
        // yield "Change Issue Status  from Open  to Closed.".
        var onResource = string.IsNullOrEmpty(this.ResourceName) ? "" : " on " + this.ResourceName + " ";
        var fromStatus = string.IsNullOrEmpty(this.FromStatus) ? "" : " from " + this.FromStatus + " ";
        return new ExtendedRichDescription(new RichDescription($"Change Issue Status {fromStatus} to {this.ToStatus}{onResource}."));
    }

    public async override Task EventOccurredAsync(
      PipelineEventInfo info,
      IssueTrackerProject issueTracker,
      SecureResources issueTrackerInfo)
    {
        // Only the application, release and build ids come from the triggering build, and every
        // other context slot is null.
        BuildMasterVariableEvaluationContext variableContext = new(new Privobex.BuildMaster.Extensibility.SimpleBuildMasterContext(null, info.BuildInfo.Application_Id, null, null, null, null, null, info.BuildInfo.Release_Id, info.BuildInfo.Build_Id));
        // The same variable context both shapes the filter and goes along with it, so filter
        // expressions resolve against this build.
        IssuesEnumerationContext context = new IssuesEnumerationContext(
          await issueTracker.CreateQueryFilterAsync(variableContext).ConfigureAwait(false), variableContext);
        // FromStatus is passed through even when empty.
        await issueTracker.TransitionIssuesAsync(this.FromStatus, this.ToStatus, this.Comment, context);
    }
}
