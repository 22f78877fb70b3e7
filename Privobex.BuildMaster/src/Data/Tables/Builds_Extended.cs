using Privobex.Data;

namespace Privobex.BuildMaster.Data.Tables;

/// <summary>
/// A row of Builds_Extended, with the columns its readers use.
/// </summary>
public sealed partial class Builds_Extended : Privobex.BuildMaster.Data.IBuildData
{
    private string buildConfigurationXml;
    private DataModels.BuildConfiguration buildConfiguration;

    public YNIndicator AllowOutOfSequencePromotions_Indicator { get; set; }
    public int Application_Id { get; set; }
    public string Application_Name { get; set; }
    public YNIndicator AutoDeployRelease_Indicator { get; set; }
    /// <summary>The settings read from BuildConfiguration_Xml (defaults when none are stored).</summary>
    public DataModels.BuildConfiguration BuildConfiguration => this.buildConfiguration ??= (Privobex.Serialization.Persistence.TryDeserializeFromPersistedObjectXml<DataModels.BuildConfiguration>(this.buildConfigurationXml, out var config) ? config : null) ?? new();
    public string BuildConfiguration_Xml
    {
        get => this.buildConfigurationXml;
        set
        {
            this.buildConfigurationXml = value;
            this.buildConfiguration = null;
        }
    }
    public string BuildStatus_Name { get; set; }
    public int Build_Id { get; set; }
    public string Build_Number { get; set; }
    public int? Build_Sequence { get; set; }
    public CIServerBuilds_Extended CIBuildInfo { get; set; }
    public int? CIBuild_Id { get; set; }
    public string CIProject_Name { get; set; }
    public string CreatedBy_User_Name { get; set; }
    public DateTime? CreatedOn_Date { get; set; }
    public int? Current_Environment_Id { get; set; }
    public string Current_Environment_Name { get; set; }
    public string Current_ExecutionStatus_Name { get; set; }
    public DateTime? Current_Promoted_Date { get; set; }
    public int? Current_Promotion_Environment_Id { get; set; }
    public string DockerRepository_Name { get; set; }
    public int? Final_Environment_Id { get; set; }
    public int? First_Environment_Id { get; set; }
    public string Furthest_PipelineStage_Name { get; set; }
    public string GitBranch_Name { get; set; }
    public string GitCommit { get; set; }
    public string GitRepository_Name { get; set; }
    public int? Latest_Execution_Environment_Id { get; set; }
    public int? Latest_Execution_Id { get; set; }
    public string Latest_Execution_RunState_Code { get; set; }
    public string Latest_Execution_Status_Code { get; set; }
    public string Latest_PipelineStage_Name { get; set; }
    public DateTime? Latest_Promotion_Date { get; set; }
    public int? Latest_Promotion_Id { get; set; }
    public int? Next_Environment_Id { get; set; }
    public string Next_Environment_Name { get; set; }
    public int? Pipeline_Id { get; set; }
    public string Pipeline_Name { get; set; }
    public string RejectedBy_User_Name { get; set; }
    public DateTime? Rejected_Date { get; set; }
    public string Rejection_Notes { get; set; }
    public string ReleaseStatus_Name { get; set; }
    public int? Release_Id { get; set; }
    public string Release_Name { get; set; }
    public string Release_Number { get; set; }
    public int? Release_Sequence { get; set; }
    public int? Workflow_Id { get; set; }
    public string Workflow_Name { get; set; }
}
