/*
 * Posts a status for a commit to a git service. ExecuteAsync first resolves the repository
 * connection named by ResourceName. It then picks the status text and description, either from the
 * run's execution status or from the explicit Status and Description. Finally it logs the change
 * and sends it to the repository's SetCommitStatusAsync together with the additional context.
 * GetDescription summarises the configured commit and status for the editor.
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
    [DisplayName("Set Git Commit Status")]
    [Description("Sets a status message on Git server for a commit.")]
    [ScriptAlias("Set-CommitStatus")]
    [ScriptNamespace("Git", PreferUnqualified = false)]
    [Tag("Git")]
    [DefaultProperty(nameof(Status))]
    public sealed class SetGitCommitStatusOperation : GitServiceOperation
    {
        /// <summary>
        /// "CommitHash" is still accepted as an obsolete alias, so older scripts keep binding to
        /// this property.
        /// </summary>
        [DisplayName("Commit")]
        [ScriptAlias("Commit")]
        [ScriptAlias("CommitHash", Obsolete = true)]
        [DefaultValue("$Commit")]
        public string? Commit { get; set; }
        /// <summary>
        /// A blank status or the suggested value "auto" means the status is determined
        /// automatically from the run.
        /// </summary>
        [ScriptAlias("Status")]
        [PlaceholderText("Automatically determine status")]
        [SuggestableValue("auto", "error", "failure", "pending", "success")]
        public string? Status { get; set; }

        /// <summary>
        /// Passed unchanged as the last data argument to SetCommitStatusAsync.
        /// </summary>
        [Category("Descriptions")]
        [DisplayName("Additional context")]
        [Description("Appears in the commit status dialog on GitHub after \"ci/buildmaster\". Used to differentiate " +
                "between multiple BuildMaster statuses on the same commit. In most cases, it is safe to leave this " +
                "blank.")]
        [ScriptAlias("AdditionalContext")]
        public string? AdditionalContext { get; set; }

        /// <summary>
        /// Used only when Status is set to something other than blank or "auto"; the three
        /// descriptions below apply in the automatic case.
        /// </summary>
        [Category("Descriptions")]
        [ScriptAlias("Description")]
        [Description("Used for all statuses except 'auto'")]
        [DefaultValue("#$ExecutionId in progress...")]
        public string? Description { get; set; }
        [Category("Descriptions")]
        [DisplayName("Complete (success)")]
        [ScriptAlias("NormalDescription")]
        [DefaultValue("#$ExecutionId completed.")]
        public string? NormalDescription { get; set; }
        [Category("Descriptions")]
        [DisplayName("Complete (warning)")]
        [ScriptAlias("WarningDescription")]
        [DefaultValue("#$ExecutionId completed with warnings.")]
        public string? WarningDescription { get; set; }
        [Category("Descriptions")]
        [DisplayName("Complete (error)")]
        [ScriptAlias("ErrorDescription")]
        [DefaultValue("#$ExecutionId failed!")]
        public string? ErrorDescription { get; set; }

        /// <summary>
        /// A blank, whitespace-only or "auto" Status (compared case-insensitively, so "AUTO"
        /// matches) maps the run's state. Normal gives ("success", NormalDescription). Warning also
        /// gives "success", but with WarningDescription, e.g. "#$ExecutionId completed with
        /// warnings.". Every other state gives ("error", ErrorDescription). Any other Status, such
        /// as "pending", is passed through as written with Description.
        /// </summary>
        public override async Task ExecuteAsync(IOperationExecutionContext context)
        {
            // The type pattern both checks and casts, so a missing resource and a resource of the
            // wrong type fail the same way before any status is worked out.
            if (!context.TryGetSecureResource(SecureResourceType.GitRepository, this.ResourceName, out var resource) || resource is not GitServiceRepository repository)
                throw new ExecutionFailureException("Missing or invalid git repository connection.");

            (var commitStatus, var description) = string.IsNullOrWhiteSpace(this.Status) || string.Equals(this.Status, "auto", StringComparison.OrdinalIgnoreCase)
                ? context.ExecutionStatus switch
                {
                    ExecutionStatus.Normal => ("success", this.NormalDescription),
                    ExecutionStatus.Warning => ("success", this.WarningDescription),
                    _ => ("error", this.ErrorDescription),
                }
                : (this.Status, this.Description)
            ;

            // Logs the resolved status, not the raw Status property, so "auto" appears as
            // "success" or "error".
            this.LogInformation($"Setting status of {this.Commit} to {commitStatus} on {this.ResourceName}...");

            // Awaited with the context's cancellation token, so cancelling the run cancels the
            // status call.
            await repository.SetCommitStatusAsync(
                context,
                this.Commit,
                commitStatus,
                description,
                this.AdditionalContext,
                context.CancellationToken
            );
        }

        protected override ExtendedRichDescription GetDescription(IOperationConfiguration config)
        {
            // Shows the configured Status text as written, so an automatic status appears blank or
            // as "auto" here rather than as the value resolved at run time.
            return new ExtendedRichDescription(
                new RichDescription("Set Commit Status on ", new Hilite((string)config[nameof(this.Commit)]), " to ", new Hilite((string)config[nameof(this.Status)]))
            );
        }
    }
}
