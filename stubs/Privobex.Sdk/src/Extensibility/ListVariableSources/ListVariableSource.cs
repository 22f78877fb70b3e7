// Replacement for the maker's SDK library: only the members this product calls.
using System.Collections.Generic;
using System.Threading.Tasks;
using Privobex.Documentation;

namespace Privobex.Extensibility.ListVariableSources;

/// <summary>
/// Where a list variable takes its values from (the product persists its configuration and asks it
/// for the values when a variable is prompted for).
/// </summary>
public abstract class ListVariableSource
{
    protected ListVariableSource()
    {
    }

    /// <summary>The values to choose from in the scope given.</summary>
    public abstract Task<IEnumerable<string>> EnumerateValuesAsync(ValueEnumerationContext context);

    /// <summary>The source in words, shown where the variable is edited.</summary>
    public abstract RichDescription GetDescription();
}
