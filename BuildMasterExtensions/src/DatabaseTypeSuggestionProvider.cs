/*
 * Suggests the name of each component ExtensionsManager returns for the DatabaseConnection base
 * class, as a synchronous sequence wrapped for async enumeration; neither the configuration nor
 * the token affects the result.
 */
using Privobex.BuildMaster;
using Privobex.Extensibility;
using Privobex.Extensibility.DatabaseConnections;
using Privobex.Web;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Privobex.BuildMaster.Extensibility
{
    internal sealed class DatabaseTypeSuggestionProvider : ISuggestionProvider
    {
        public IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, CancellationToken cancellationToken)
            => ExtensionsManager.GetComponentsByBaseClass<DatabaseConnection>().Select(p => p.Name).ToAsyncEnumerable();
    }
}
