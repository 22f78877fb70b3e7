using System;
using Privobex.BuildMaster.Data.Tables;

namespace Privobex.BuildMaster
{
    /// <summary>
    /// Returns deployable information for a specific release.
    /// </summary>
    [Serializable]
    public sealed class DeployableInfo
    {
        /// <summary>
        /// Flattens one extended release-deployable row. For an import, release number and id come
        /// from the referenced release, falling back to this release's own values.
        /// </summary>
        public DeployableInfo(ReleaseDeployables_Extended releaseDeployable)
        {
            if (releaseDeployable == null)
                throw new ArgumentNullException(nameof(releaseDeployable));

            this.ApplicationId = releaseDeployable.Application_Id;
            this.ApplicationName = releaseDeployable.Application_Name;
            this.DeployableId = releaseDeployable.Deployable_Id;
            this.DeployableName = releaseDeployable.Deployable_Name;
            // Null here means the deployable is not taken from another application.
            this.ImportedFromApplicationId = releaseDeployable.Referenced_Application_Id;
            this.ImportedFromApplicationName = releaseDeployable.Referenced_Application_Name;
            // Example: referenced number "2.1" on release "5.0" gives ReleaseNumber "2.1"; with no
            // reference it stays "5.0".
            this.ReleaseNumber = releaseDeployable.Referenced_Release_Number ?? releaseDeployable.Release_Number;
            this.ReleaseId = releaseDeployable.Referenced_Release_Id ?? releaseDeployable.Release_Id;
        }

        /// <summary>
        /// Gets the application id.
        /// </summary>
        public int ApplicationId { get; }
        /// <summary>
        /// Gets the application name.
        /// </summary>
        public string ApplicationName { get; }
        /// <summary>
        /// Gets the deployable id.
        /// </summary>
        public int DeployableId { get; }
        /// <summary>
        /// Gets the deployable name.
        /// </summary>
        public string DeployableName { get; }
        /// <summary>
        /// Gets the imported from application id, if the deployable is an import.
        /// </summary>
        public int? ImportedFromApplicationId { get; }
        /// <summary>
        /// Gets a value indicating whether the deployable is imported from another application.
        /// </summary>
        public bool IsImported => this.ImportedFromApplicationId != null && this.ImportedFromApplicationId != this.ApplicationId;
        /// <summary>
        /// Gets the release number.
        /// </summary>
        public string ReleaseNumber { get; }
        /// <summary>
        /// Gets the release id, for the associated application.
        /// </summary>
        public int? ReleaseId { get; }
        /// <summary>
        /// Gets the imported from application name, if the deployable is an import.
        /// </summary>
        public string ImportedFromApplicationName { get; }

        /// <summary>
        /// Imported deployables show as "SourceApp::Deployable", plain ones as just the name.
        /// GetDeployable(name) matches on this exact form, so changing it changes lookups.
        /// </summary>
        public override string ToString()
        {
            return this.IsImported
                ? this.ImportedFromApplicationName + "::" + this.DeployableName
                : this.DeployableName;
        }
    }
}
