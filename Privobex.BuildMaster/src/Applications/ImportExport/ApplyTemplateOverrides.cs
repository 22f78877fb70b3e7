/*
 * Chooses which parts of a template ApplyTemplateExecution imports; each flag starts as true, so a
 * new or unset instance imports everything.
 */
using System.ComponentModel;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Applications.ImportExport
{
    [SlimSerializable]
    public sealed class ApplyTemplateOverrides
    {
        [Persistent]
        [DisplayName("Application configuration")]
        public bool ApplicationConfiguration { get; set; } = true;
        [Persistent]
        public bool Pipelines { get; set; } = true;
        [Persistent]
        [DisplayName("Release templates")]
        public bool ReleaseTemplates { get; set; } = true;
        /// <summary>
        /// Enables both the plans and the script assets import steps.
        /// </summary>
        [Persistent]
        public bool Scripts { get; set; } = true;
        [Persistent]
        [DisplayName("Repository monitors")]
        public bool RepositoryMonitors { get; set; } = true;
        [Persistent]
        public bool Webhooks { get; set; } = true;
        [Persistent]
        [DisplayName("Setup template")]
        public bool SetupTemplate { get; set; } = true;

        /// <summary>
        /// True only when all seven flags are true, meaning no part has been deselected.
        /// </summary>
        public bool IsDefault()
        {
            return this.ApplicationConfiguration
                && this.Pipelines
                && this.ReleaseTemplates
                && this.Scripts
                && this.RepositoryMonitors
                && this.Webhooks
                && this.SetupTemplate;
        }
    }
}
