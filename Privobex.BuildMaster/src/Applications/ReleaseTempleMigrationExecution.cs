using System.Threading.Tasks;
using Privobex.BuildMaster.GeneralExecutions;
using Privobex.Diagnostics;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications
{
    /// <summary>
    /// Migrates the 'Default' release template.
    /// </summary>
    public sealed class ReleaseTempleMigrationExecution : GeneralExecution
    {
        /// <summary>
        /// Gets or sets the application IDs (or null to target all applications).
        /// </summary>
        [Persistent]
        public int[] ApplicationIds { get; set; }
        /// <summary>
        /// Gets or sets whether to include template files in the global raft.
        /// </summary>
        [Persistent]
        public bool IncludeGlobal { get; set; }
        /// <summary>
        /// Gets or sets whether to always migrate the release template, even if migration failed due to unsupported tokens.
        /// </summary>
        [Persistent]
        public bool ForceMigrate { get; set; }
        /// <summary>
        /// Gets or sets whether to test migration without saving changes to release templates.
        /// </summary>
        [Persistent]
        public bool DryRun { get; set; }
        /// <summary>
        /// Delete default template
        /// </summary>
        [Persistent]
        public bool DeleteTemplate { get; set; }

        /// <inheritdoc/>
        public override Task ExecuteAsync(IGeneralExecutionContext context)
        {
            // The warning is logged before migration starts so the log states up front that
            // nothing will be saved.
            if (this.DryRun)
            {
                ((ILogSink)context.Log).LogWarning("Dry run mode is enabled; release template changes will not be saved.");
            }

            // All work runs synchronously on this thread; the returned task is already complete,
            // so callers awaiting it see any exception only as a direct throw from this call.
            ReleaseTemplate.Migrate(this.ApplicationIds, this.IncludeGlobal, this.ForceMigrate, this.DryRun, this.DeleteTemplate, context.Log);
            return Task.CompletedTask;
        }
    }
}
