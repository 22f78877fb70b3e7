/*
 * Holds the values a recipe editor works with as settable auto-properties, nearly all nullable
 * integer ids that stay null until assigned.
 */
using System;

namespace Privobex.BuildMaster.Web.Controls.Extensions.Internal
{
    /// <summary>
    /// Sealed, so any new context value goes into this class rather than a subclass.
    /// </summary>
    public sealed class RecipeEditorContext : ExtensionEditorContext
    {
        public int? ActionGroupId { get; set; }
        public int? ApplicationId { get; set; }
        public int? ActionSequence { get; set; }
        public int? ApplicationGroupId { get; set; }
        public int? BuildNumber  { get; set; }
        /// <summary>
        /// Unlike the other ids, the release number is kept as text.
        /// </summary>
        public string ReleaseNumber { get; set; }
        public int? EnvironmentId { get; set; }
        public int? ChangeControlId { get; set; }
        public int? ConfigurationFileId { get; set; }
        public int? DatabaseChangeScriptId { get; set; }
        public int? DatabaseProviderId { get; set; }
        public int? ExecutionId { get; set; }
        public int? IssueTrackingProviderId { get; set; }
        public int? ScmProviderId { get; set; }
        public int? ServerId { get; set; }
        /// <summary>
        /// This array has no default, so it is null until assigned.
        /// </summary>
        public int[] WorkflowSteps { get; set; }
        public int? WorkflowId { get; set; }
        public int? WorkflowStepSequence  { get; set; }
    }
}
