/*
 * Merges a pull request on a git service. ExecuteAsync resolves the repository connection named by
 * ResourceName and logs the request. It then passes the pull id, the expected head commit, the
 * commit message and the merge method to the repository's MergePullRequestAsync. GetDescription
 * builds the editor summary from the configured id and method only.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.Documentation;
using Privobex.ExecutionEngine.Executer;
using Privobex.Extensibility;
using Privobex.Extensibility.Git;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.SecureResources;
using Privobex.Web;

#nullable enable

namespace Privobex.Extensions.Operations
{
    [DisplayName("Merge Git Pull Request")]
    [Description("Merges a pull/merge request in a git repository.")]
    [ScriptAlias("Merge-PullRequest")]
    [ScriptNamespace("Git", PreferUnqualified = false)]
    [Tag("Git")]
    public sealed class MergePullRequestOperation : GitServiceOperation
    {
        /// <summary>
        /// Defaults to the $PullRequestId variable and is passed as text, without parsing, to the
        /// repository call.
        /// </summary>
        [DisplayName("Request Id")]
        [ScriptAlias("Id")]
        [DefaultValue("$PullRequestId")]
        public string? PullId { get; set; }

        [Category("Merge commit")]
        [DisplayName("Merge method")]
        [ScriptAlias("Method")]
        [DefaultValue("merge")]
        [SuggestableValue("merge", "rebase", "squash")]
        public string? Method { get; set; }

        [Category("Merge commit")]
        [DisplayName("Commit message")]
        [ScriptAlias("Message")]
        [PlaceholderText("Auto generated")]
        public string? CommitMessage { get; set; }

        /// <summary>
        /// Defaults to $Commit. It is handed unchanged to MergePullRequestAsync, which receives it
        /// alongside the pull id.
        /// </summary>
        [Category("Advanced")]
        [DisplayName("Head commit")]
        [ScriptAlias("Head")]
        [DefaultValue("$Commit")]
        [Description("Pull request must match to allow merge")]
        public string? HeadCommit { get; set; }

        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // The type pattern both checks and casts, so a resource of any other type fails just
            // like a failed lookup.
            if (!context.TryGetSecureResource(SecureResourceType.GitRepository, this.ResourceName, out var resource) || resource is not GitServiceRepository repository)
                throw new ExecutionFailureException("Missing or invalid git repository connection.");

            this.LogInformation($"Merging {this.PullId} in {this.ResourceName}...");

            // Awaited with the context's cancellation token, so cancelling the run cancels the
            // merge call.
            await repository.MergePullRequestAsync(
                context,
                this.PullId,
                this.HeadCommit,
                this.CommitMessage,
                this.Method,
                context.CancellationToken
            );
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // The method text is shown as written except for "merge", which reads "merge commit".
            // For example, "squash" gives "with squash".
            return new ExtendedRichDescription(
                new RichDescription("Merge Pull Request ", new Hilite(AH.NullIf((string)config[nameof(this.PullId)], "$PullRequestId"))),
                new RichDescription("with ", (string)config[nameof(this.Method)] == "merge" ? "merge commit" : (string)config[nameof(this.Method)])
            );
        }
    }
}
