/*
 * Lists deployment plan raft items for the configured application as suggestion strings, yielding
 * each item's id rewritten relative to that application through the raft source opened here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Operations.BuildMaster;

internal sealed class PlanSuggestionProvider : ISuggestionProvider
{
    public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using var rafts = new RaftItemSource(false);
        // A configuration that is not an IResourceResolutionContext gives a null application id,
        // which is passed to both the lookup and the id rewriting.
        var items = await rafts.GetAllItemsForContextAsync((config as IResourceResolutionContext)?.ApplicationId, RaftItemType.DeploymentPlan);
        foreach (var name in items.Select(i => i.RaftItemId.ToAppRelativeId((config as IResourceResolutionContext)?.ApplicationId)))
            yield return name;
    }
}
