// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Serialization;

namespace Privobex.Extensibility.CIServers;

/// <summary>A project of a CI server, stored as a secure resource; the product imports its builds.</summary>
public abstract class CIProject : SecureResource
{
    protected CIProject()
    {
    }

    [Persistent]
    public string ProjectId { get; set; }
    [Persistent]
    public DateTime? LastSync { get; set; }
    [Persistent]
    public string LastSyncError { get; set; }

    public abstract IAsyncEnumerable<CIBuildInfo> GetBuildsAsync(ICredentialResolutionContext context, CancellationToken cancellationToken = default);
    /// <summary>The variables of a build of the project, by name (none, for a server that has none).</summary>
    public virtual async IAsyncEnumerable<KeyValuePair<string, string>> GetBuildVariablesAsync(string buildId, ICredentialResolutionContext context, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await Task.CompletedTask;
        yield break;
    }
}
