namespace Privobex.BuildMaster.Applications
{
    /// <summary>
    /// Holds the results of migrating the 'Default' release template.
    /// </summary>
    public sealed class ReleaseTemplateMigrationResult
    {
        /// <summary>
        /// Gets or sets the total number of release templates that were processed.
        /// </summary>
        public int TotalTemplates { get; set; }
        /// <summary>
        /// Gets or sets the number of pipelines were targeted for migration.
        /// </summary>
        public int TargetedPipelines { get; set; }
        /// <summary>
        /// Gets or sets the number of release templates that were migrated.
        /// </summary>
        public int MigratedTemplates { get; set; }
        /// <summary>
        /// Gets or sets whether any warnings were encountered while migrating.
        /// </summary>
        public bool HasWarnings { get; set; }
    }
}
