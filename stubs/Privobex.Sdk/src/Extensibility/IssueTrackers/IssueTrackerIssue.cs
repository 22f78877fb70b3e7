// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.IssueSources;

namespace Privobex.Extensibility.IssueTrackers;

/// <summary>An issue as an issue tracker reports it.</summary>
public sealed class IssueTrackerIssue : IIssueTrackerIssue
{
    public IssueTrackerIssue(string id, string status, string type, string title, string description, string submitter, DateTime submittedDate, bool isClosed, string url)
    {
        this.Id = id ?? throw new ArgumentNullException(nameof(id));
        this.Status = status;
        this.Type = type;
        this.Title = title;
        this.Description = description;
        this.Submitter = submitter;
        this.SubmittedDate = submittedDate;
        this.IsClosed = isClosed;
        this.Url = url;
    }

    public string Id { get; }
    public string Status { get; }
    public string Type { get; }
    public string Title { get; }
    public string Description { get; }
    public string Submitter { get; }
    public DateTime SubmittedDate { get; }
    public bool IsClosed { get; }
    public string Url { get; }
}
