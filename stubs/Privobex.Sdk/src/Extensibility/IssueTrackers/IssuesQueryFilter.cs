// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.Extensibility.IssueTrackers;

/// <summary>Which issues a project is asked for; each tracker derives its own filter.</summary>
public abstract class IssuesQueryFilter
{
    protected IssuesQueryFilter()
    {
    }
}
