namespace Privobex.BuildMaster.Data;

// The older pages name the licensed features an upgrade unlocks.
public static partial class Domains
{
    /// <summary>The features the upgrade controls (UpgradeOverview) check the licence for.</summary>
    public static class UpgradeCodes
    {
        public const string BuildSchedulesUnlimited = "bs";
        public const string ChangeControls = "cc";
        public const string ChangeScriptDeployer = "csd";
        public const string ConfigFileTemplates = "cft";
        public const string ConfigFilesUnlimited = "cf";
        public const string DeployableDependencies = "dd";
        public const string GroupApprovals = "ga";
        public const string IssueTrackersUnlimited = "it";
        public const string PromotionRequirements = "pr";
        public const string ScopedPrivileges = "sp";
        public const string SourceControlUnlimited = "sc";
    }
}
