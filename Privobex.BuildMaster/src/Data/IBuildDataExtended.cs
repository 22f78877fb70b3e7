/*
 * Adds creation date, status, release name and the latest execution's date, id, run state and
 * status to IBuildData; the dates and execution id are nullable.
 */
namespace Privobex.BuildMaster.Data;

using System;

public interface IBuildDataExtended : IBuildData
{
    DateTime? CreatedOn_Date { get; }
    string BuildStatus_Name { get; }
    DateTime? Latest_Execution_Date { get; }
    int? Latest_Execution_Id { get; }
    string Latest_Execution_RunState_Code { get; }
    string Latest_Execution_Status_Code { get; }
    string Release_Name { get; }
}
