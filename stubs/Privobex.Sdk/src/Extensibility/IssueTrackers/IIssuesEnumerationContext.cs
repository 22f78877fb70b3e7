// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.Credentials;

namespace Privobex.Extensibility.IssueTrackers;

/// <summary>The filter and scope of an issue enumeration.</summary>
public interface IIssuesEnumerationContext : ICredentialResolutionContext
{
    IssuesQueryFilter Filter { get; }
}
