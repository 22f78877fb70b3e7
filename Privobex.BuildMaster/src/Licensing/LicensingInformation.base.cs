using Privobex.Licensing;

#nullable enable

namespace Privobex.BuildMaster.Licensing;

// The older pages read the licence's features through LicensingInformation.Instance.
public static partial class LicensingInformation
{
    /// <summary>The features of the installed licence key, read anew on each use.</summary>
    public static LicensedFeatures Instance => new LicensedFeatures(Current);

    /// <summary>
    /// What the installed key allows: a valid, unexpired key of the Plus edition or above (or a trial) allows
    /// every feature without limit; with no such key (or none at all) the features are off and nothing is allowed.
    /// </summary>
    public sealed class LicensedFeatures
    {
        private readonly LicenseDetails<BuildMasterLicenseKey>? details;

        internal LicensedFeatures(LicenseDetails<BuildMasterLicenseKey>? details) => this.details = details;

        private bool Full => this.details != null && this.details.IsLicenseKeyValid && !this.details.IsLicenseKeyExpired
            && this.details.LicenseKey?.LicenseType is BuildMasterLicenseType.Plus or BuildMasterLicenseType.Professional or BuildMasterLicenseType.Enterprise
                or BuildMasterLicenseType.Trial or BuildMasterLicenseType.EnterpriseTrial;

        /// <summary>The installed key, or null.</summary>
        public BuildMasterLicenseKey? CanonicalKey => this.details?.LicenseKey;
        /// <summary>The installed keys (one at most).</summary>
        public IEnumerable<BuildMasterLicenseKey> Keys => this.CanonicalKey == null ? Enumerable.Empty<BuildMasterLicenseKey>() : new[] { this.CanonicalKey };

        /// <summary>The features of the Plus edition as a whole.</summary>
        public bool? PlusFeatures => this.Full;
        public int? MaxServers => this.Full ? int.MaxValue : null;
        public bool? ChangeControls => this.Full;
        public bool? ChangeScriptDeployer => this.Full;
        public bool? ConfigFilesUnlimited => this.Full;
        public bool? ConfigFileTemplates => this.Full;
        public bool? EnvironmentsUnlimited => this.Full;
        public bool? IssueTrackersUnlimited => this.Full;
        public bool? PromotionRequirements => this.Full;
        public bool? ServerGroups => this.Full;
        public bool? SourceControlUnlimited => this.Full;
        public bool? WorkflowsUnlimited => this.Full;
    }
}
