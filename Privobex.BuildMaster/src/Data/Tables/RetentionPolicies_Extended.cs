using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of RetentionPolicies_Extended, with the columns its readers use.
/// </summary>
public sealed partial class RetentionPolicies_Extended
{
    public YNIndicator Active_Indicator { get; set; }
    public int? PurgeIn_ApplicationGroup_Id { get; set; }
    public string PurgeIn_ApplicationGroup_Name { get; set; }
    public int? PurgeIn_Application_Id { get; set; }
    public string PurgeIn_Application_Name { get; set; }
    public int? PurgeIn_Environment_Id { get; set; }
    public string PurgeIn_Environment_Name { get; set; }
    public YNIndicator PurgeIn_OnlyDeployedReleases_Indicator { get; set; }
    public YNIndicator PurgeIn_OnlyRejectedBuilds_Indicator { get; set; }
    public string PurgeIn_Pipeline_Name { get; set; }
    public YNIndicator? PurgeOrphanedArtifacts_Indicator { get; set; }
    public string PurgeType_Code { get; set; }
    public int? PurgeWindow_Duration_Minutes { get; set; }
    public int? PurgeWindow_Start_Minutes { get; set; }
    public int RetentionPolicy_Id { get; set; }
    public string RetentionPolicy_Name { get; set; }
    public int? Retention_Count { get; set; }
    public int? Retention_Days_Count { get; set; }
    public int? Retention_Size { get; set; }
}
