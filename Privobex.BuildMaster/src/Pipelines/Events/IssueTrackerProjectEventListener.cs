/*
 * Base for listeners that act on an issue tracker project linked to the build's application. The
 * sealed EventOccurredAsync picks one project resource, checks that it has a version mapping
 * expression, and then passes the project and its resource record to the abstract overload that
 * subclasses implement.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.EventListeners;
using Privobex.Documentation;
using Privobex.Extensibility.IssueTrackers;

namespace Privobex.BuildMaster.Pipelines.Events;

public abstract class IssueTrackerProjectEventListener : PipelineEventListener
{
    public string? ResourceName { get; set; }

    public override ExtendedRichDescription GetDescription() => new ExtendedRichDescription(new RichDescription("Close Version on " + this.ResourceName));

    public sealed override Task EventOccurredAsync(PipelineEventInfo info)
    {
        // Candidates are the application's resources with type code "I" whose Resource is an
        // IssueTrackerProject; anything else is dropped here.
        List<SecureResources> list = DB.SecureResources_GetSecureResources(info.BuildInfo.Application_Id).Where(r => r.ResourceType_Code == "I").Where(r => r.Resource is IssueTrackerProject).ToList();
        SecureResources issueTracker;
        // With no name configured, the choice must be unambiguous: exactly one candidate is used,
        // while zero or several throw with different messages.
        if (string.IsNullOrEmpty(this.ResourceName))
        {
            if (list.Count == 1)
            {
                issueTracker = list[0];
            }
            else
            {
                if (list.Count == 0)
                    throw new InvalidOperationException("Could not find an issue tracker project connection on this application.");
                throw new InvalidOperationException("There are multiple issue tracker projects associated with this application.");
            }
        }
        else
            issueTracker = list.FirstOrDefault<SecureResources>(MatchesResourceName) ?? throw new InvalidOperationException("Could not find an issue tracker project connection named \"" + this.ResourceName + "\".");
        if (!(issueTracker.Resource is IssueTrackerProject issueTrackerProject))
            throw new InvalidOperationException($"\"{this.ResourceName}\" is not a {"IssueTrackerProject"}.");
        // A project without a version mapping expression is rejected before the subclass runs, so
        // every override can rely on it being non-empty.
        return string.IsNullOrEmpty(issueTrackerProject.SimpleVersionMappingExpression) ? throw new InvalidOperationException("\"" + this.ResourceName + "\" does not specify a version mapping expression.") : this.EventOccurredAsync(info, issueTrackerProject, issueTracker);

        // Names match case-insensitively, and if several resources share a name the first in list
        // order wins.
        bool MatchesResourceName(SecureResources r) => this.ResourceName.Equals(r.SecureResource_Name, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Subclasses receive the resolved project together with its resource record.
    /// </summary>
    public abstract Task EventOccurredAsync(
      PipelineEventInfo info,
      IssueTrackerProject issueTracker,
      SecureResources issueTrackerInfo);
}
