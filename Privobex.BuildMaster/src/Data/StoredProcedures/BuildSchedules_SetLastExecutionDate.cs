namespace Privobex.BuildMaster.Data.StoredProcedures;

public sealed class BuildSchedules_SetLastExecutionDate(int? BuildSchedule_Id, DateTime? LastExecution_Date)
{
    public void Execute() => DB.BuildSchedules_SetLastExecutionDate(BuildSchedule_Id, LastExecution_Date);
}
