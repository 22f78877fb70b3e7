// Replacement for the maker's SDK library: only the members this product calls.
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.Web;

namespace Privobex.Extensibility.SecureResources;

/// <summary>Suggests the names of the stored resources of type <typeparamref name="TResource"/> visible in the editor's scope.</summary>
public sealed class SecureResourceSuggestionProvider<TResource> : ISuggestionProvider
    where TResource : SecureResource
{
    public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var context = config?.EditorContext as IResourceResolutionContext ?? new ResourceResolutionContext(null);
        foreach (var info in SDK.GetSecureResources(context))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (SDK.Deserialize(info) is TResource)
                yield return info.QualifiedName;
        }
        await Task.CompletedTask.ConfigureAwait(false);
    }
}
