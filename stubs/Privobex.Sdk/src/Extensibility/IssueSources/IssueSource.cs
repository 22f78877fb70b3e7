// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;
using Privobex.Extensibility.IssueTrackers;
using Privobex.Serialization;

namespace Privobex.Extensibility.IssueSources;

/// <summary>An older kind of issue source bound to a release (persisted by the product).</summary>
public abstract class IssueSource
{
    protected IssueSource()
    {
    }

    [Persistent]
    public string ResourceName { get; set; }

    /// <summary>The types of secure resource the source can read its issues through (none unless a source names some).</summary>
    public virtual IEnumerable<Type> CompatibleResources => Type.EmptyTypes;

    public abstract RichDescription GetDescription();
    public abstract Task<IEnumerable<IIssueTrackerIssue>> EnumerateIssuesAsync(IIssueSourceEnumerationContext context);
}
