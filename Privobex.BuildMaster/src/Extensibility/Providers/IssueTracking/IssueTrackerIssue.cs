namespace Privobex.BuildMaster.Extensibility.Providers.IssueTracking;

/// <summary>
/// An issue as an older issue tracking provider reports it; whether it is closed and its URL are
/// asked of the provider.
/// </summary>
public class IssueTrackerIssue
{
    public IssueTrackerIssue(string issueId, string issueStatus, string issueTitle, string issueDescription)
    {
        this.IssueId = issueId;
        this.IssueStatus = issueStatus;
        this.IssueTitle = issueTitle;
        this.IssueDescription = issueDescription;
    }

    public string IssueId { get; }
    public string IssueStatus { get; }
    public string IssueTitle { get; }
    public string IssueDescription { get; }
}
