namespace Privobex.BuildMaster.Data;

using System;

/// <summary>
/// One execution of a build: its id, the user who created it, start and end times, run state,
/// status and an optional environment.
/// </summary>
public interface IBuildExecutionData : IBuildData
{
    int Execution_Id { get; }
    string CreatedBy_User_Name { get; }
    DateTime ExecutionStart_Date { get; }
    /// <summary>
    /// Nullable, unlike the start date, so an execution can exist without an end time.
    /// </summary>
    DateTime? ExecutionEnded_Date { get; }
    string ExecutionRunState_Code { get; }
    string ExecutionStatus_Code { get; }
    int? Environment_Id { get; }
}
