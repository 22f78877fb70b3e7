// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.IssueTrackers;

/// <summary>An issue tracking service (its name, and the resource and credential types it uses); one instance per type.</summary>
public abstract class IssueTrackerService
{
    protected IssueTrackerService()
    {
    }

    public abstract string ServiceName { get; }
    public abstract Type ProjectType { get; }
    public abstract Type CredentialType { get; }
    public virtual string DisplayName => this.ServiceName;
}
