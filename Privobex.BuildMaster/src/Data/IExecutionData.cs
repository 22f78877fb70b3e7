/*
 * Read-only view of one execution record: its required identifier and creation and start dates,
 * plus nullable links to application, environment, release, build, promotion and pipeline. Each
 * link is held both as an identifier and as a display name or number. The nullable dates and codes
 * can be absent, for example while the execution is still running.
 */
using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public interface IExecutionData
{
    int? Application_Id { get; }
    int? ApplicationGroup_Id { get; }
    string? Application_Name { get; }
    string? CanceledBy_User_Name { get; }
    DateTime? CanceledOn_Date { get; }
    string? CreatedBy_User_Name { get; }
    DateTime CreatedOn_Date { get; }
    DateTime? ExecutionEnded_Date { get; }
    int? Environment_Id { get; }
    string? Environment_Name { get; }
    /// <summary>
    /// Execution_Id, CreatedOn_Date and ExecutionStart_Date are the only non-nullable members.
    /// </summary>
    int Execution_Id { get; }
    string? ExecutionMode_Code { get; }
    string? ExecutionRunState_Code { get; }
    string? ExecutionStatus_Code { get; }
    DateTime ExecutionStart_Date { get; }
    int? Promotion_Id { get; }
    int? Release_Id { get; }
    string? Release_Name { get; }
    string? Release_Number { get; }
    int? Build_Id { get; }
    string? Build_Number { get; }
    string? Pipeline_Name { get; }
    string? PipelineStage_Name { get; }
}
