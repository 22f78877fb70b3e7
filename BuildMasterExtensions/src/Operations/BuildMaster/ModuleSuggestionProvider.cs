/*
 * Lists module raft items visible to the configured application as suggestion strings, each item's
 * id rewritten relative to that application. The application id comes from the configuration when
 * it is an IResourceResolutionContext, and names are yielded in the order the item lookup returns
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster
{
    internal sealed class ModuleSuggestionProvider : ISuggestionProvider
    {
        public async IAsyncEnumerable<string> GetSuggestionsAsync(
            IComponentConfiguration config,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken
        )
        {
            using var rafts = new RaftItemSource(false);
            // When the configuration is not an IResourceResolutionContext, the conditional cast
            // leaves a null application id, and that null is passed on as the lookup context.
            var items = await RaftItems.GetAllItemsForContextAsync((config as IResourceResolutionContext)?.ApplicationId, RaftItemType.Module);
            foreach (var name in items.Select(i => i.RaftItemId.ToAppRelativeId((config as IResourceResolutionContext)?.ApplicationId)))
                yield return name;
        }
    }
}
