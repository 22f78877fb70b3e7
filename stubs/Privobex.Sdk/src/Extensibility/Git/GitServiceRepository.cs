// Replacement for the maker's SDK library: only the members this product calls.
using System.Threading;
using Privobex.Extensibility.Operations;

namespace Privobex.Extensibility.Git;

/// <summary>A repository of a git hosting service, which also has pull requests and commit statuses.</summary>
public abstract class GitServiceRepository : GitRepository
{
    protected GitServiceRepository()
    {
    }

    public abstract Task<string> CreatePullRequestAsync(IOperationExecutionContext context, string sourceBranch, string targetBranch, string title, string description, CancellationToken cancellationToken = default);
    public abstract Task MergePullRequestAsync(IOperationExecutionContext context, string id, string headCommit, string commitMessage, string method, CancellationToken cancellationToken = default);
    public abstract Task SetCommitStatusAsync(IOperationExecutionContext context, string commit, string status, string description, string statusContext, CancellationToken cancellationToken = default);
}
