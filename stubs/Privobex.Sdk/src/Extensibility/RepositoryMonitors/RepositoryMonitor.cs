// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Documentation;

namespace Privobex.Extensibility.RepositoryMonitors;

/// <summary>The older kind of monitor that watched a source repository's branches (persisted by the product).</summary>
public abstract class RepositoryMonitor
{
    protected RepositoryMonitor()
    {
    }

    public abstract RichDescription GetDescription();
}
