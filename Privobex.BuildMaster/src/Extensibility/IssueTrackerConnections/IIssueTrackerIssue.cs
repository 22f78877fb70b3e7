namespace Privobex.BuildMaster.Extensibility.IssueTrackerConnections;

/// <summary>
/// An issue as an issue tracker connection reports it, the way the issue synchronizer stores it.
/// </summary>
public interface IIssueTrackerIssue
{
    string Id { get; }
    string Status { get; }
    string Type { get; }
    string Title { get; }
    string Description { get; }
    string Submitter { get; }
    DateTime SubmittedDate { get; }
    bool IsClosed { get; }
    string Url { get; }
}
