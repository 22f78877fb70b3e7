/*
 * Closes the issue-tracker version that corresponds to the current build. It builds a variable
 * context from the build, application and release ids, and evaluates the tracker's version-mapping
 * expression in that context. It then scans the tracker's versions for a case-insensitive match
 * and marks it closed. When no version matches, nothing is changed.
 */
using System.ComponentModel;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility;
using Privobex.Documentation;
using Privobex.ExecutionEngine;
using Privobex.ExecutionEngine.Variables;
using Privobex.Extensibility.IssueTrackers;

namespace Privobex.BuildMaster.Pipelines.Events;

[DisplayName("Close Issue Tracker Project Version")]
[Description("Closes a Version (Milestone, Release, etc.) in the Specified Issue Tracker project.")]
public sealed class CloseVersionEventListener : IssueTrackerProjectEventListener
{
    public override ExtendedRichDescription GetDescription() => new(new RichDescription("Close current version on " + (this.ResourceName ?? "issue tracker")));

    public override async Task EventOccurredAsync(PipelineEventInfo info, IssueTrackerProject issueTracker, SecureResources issueTrackerInfo)
    {
        // One context serves both the expression evaluation and the tracker calls below.
        var config = new BuildMasterVariableEvaluationContext(new SimpleBuildMasterContext(buildId: info.BuildInfo.Build_Id, applicationId: info.BuildInfo.Application_Id, releaseId: info.BuildInfo.Release_Id));

        string versionNumber;

        // Any failure is rewrapped with the expression text, including the empty-result check
        // thrown inside this block. The empty-string message therefore ends up after "Could not
        // parse ...".
        try
        {
            versionNumber = (await ProcessedString.Parse(issueTracker.SimpleVersionMappingExpression).EvaluateValueAsync(config).ConfigureAwait(false)).AsString();

            if (string.IsNullOrEmpty(versionNumber))
            {
                throw new InvalidOperationException("Mapping expression \"" + issueTracker.SimpleVersionMappingExpression + "\" resulted in an empty string.");
            }
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException("Could not parse the Issue mapping query \"" + issueTracker.SimpleVersionMappingExpression + "\": " + ex.Message);
        }

        // The version passed on is built from the evaluated versionNumber, not from
        // version.Version, so the casing of the mapped text is the one sent to the tracker.
        await foreach (var version in issueTracker.EnumerateVersionsAsync(config))
        {
            if (string.Equals(version.Version, versionNumber, StringComparison.OrdinalIgnoreCase))
            {
                await issueTracker.EnsureVersionAsync(new IssueTrackerVersion(versionNumber, closed: true), config);
                return; // don't need to look at any more at this point
            }
        }
    }
}
