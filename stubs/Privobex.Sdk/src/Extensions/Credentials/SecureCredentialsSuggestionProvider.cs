// Replacement for the maker's SDK library: only the members this product calls.
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.Extensions.Credentials;

/// <summary>Suggests the names of the stored credentials of type <typeparamref name="TCredentials"/> visible in the editor's scope.</summary>
public sealed class SecureCredentialsSuggestionProvider<TCredentials> : ISuggestionProvider
    where TCredentials : SecureCredentials
{
    public async IAsyncEnumerable<string> GetSuggestionsAsync(IComponentConfiguration config, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var context = config?.EditorContext as ICredentialResolutionContext ?? CredentialResolutionContext.None;
        foreach (var info in SDK.GetCredentials(context))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (!string.IsNullOrEmpty(info.ConfigurationXml) && Persistence.TryDeserializeFromPersistedObjectXml<SecureCredentials>(info.ConfigurationXml, out var credentials) && credentials is TCredentials)
                yield return info.QualifiedName;
        }
        await Task.CompletedTask.ConfigureAwait(false);
    }
}
