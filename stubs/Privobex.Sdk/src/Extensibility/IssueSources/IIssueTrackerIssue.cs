// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.IssueSources;

/// <summary>An issue as an issue source reports it.</summary>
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
