// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Diagnostics;

namespace Privobex.Extensibility.IssueSources;

/// <summary>What an issue source sees while it lists issues.</summary>
public interface IIssueSourceEnumerationContext
{
    int? IssueSourceId { get; }
    int? ExecutionId { get; }
    int? ReleaseId { get; }
    int? ProjectId { get; }
    ILogSink Log { get; }
}
