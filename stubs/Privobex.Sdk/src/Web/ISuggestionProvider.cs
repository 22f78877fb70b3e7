// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.Extensibility;

namespace Privobex.Web;

/// <summary>Offers values for a property in the editors, computed from the component's current configuration.</summary>
public interface ISuggestionProvider
{
    IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken);
}
