// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;

namespace Privobex.Extensibility.RaftRepositories;

/// <summary>A raft kept as a local copy of a remote store (such as a git repository), brought up to date on demand.</summary>
public interface ISyncRaft
{
    Task SynchronizeAsync(CancellationToken cancellationToken = default);
}
