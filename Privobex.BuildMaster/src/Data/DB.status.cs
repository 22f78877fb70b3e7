namespace Privobex.BuildMaster.Data
{
    /// <summary>
    /// The column names the older configuration files overview reads from its rows.
    /// </summary>
    public static partial class DB
    {
        public static class ConfigurationFiles
        {
            public const string ConfigurationFile_Id = "ConfigurationFile_Id";
            public const string FilePath_Text = "FilePath_Text";
            public const string Active_Indicator = "Active_Indicator";
            public const string ModifiedOn_Date = "ModifiedOn_Date";
            public const string ModifiedBy_User_Name = "ModifiedBy_User_Name";
            public const string LatestVersionCreatedOn_Date = "LatestVersionCreatedOn_Date";
            public const string LatestVersionCreatedBy_User_Name = "LatestVersionCreatedBy_User_Name";
            public const string LatestVersion_VersionNotes_Text = "LatestVersion_VersionNotes_Text";
            public const string LatestDeployment_ConfigurationFileDeployment_Id = "LatestDeployment_ConfigurationFileDeployment_Id";
            public const string LatestDeployment_DeployedOn_Date = "LatestDeployment_DeployedOn_Date";
            public const string LatestDeployment_Server_Name = "LatestDeployment_Server_Name";
            public const string LatestDeployment_DeployedBy_User_Name = "LatestDeployment_DeployedBy_User_Name";
        }

        public static class Deployables
        {
            public const string Deployable_Id = "Deployable_Id";
            public const string Deployable_Name = "Deployable_Name";
        }
    }
}
