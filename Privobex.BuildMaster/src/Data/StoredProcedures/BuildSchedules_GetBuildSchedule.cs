using System.Data;

namespace Privobex.BuildMaster.Data.StoredProcedures;

public sealed class BuildSchedules_GetBuildSchedule(int? BuildSchedule_Id)
{
    public DB.Outputs.BuildSchedules_GetBuildSchedule Execute() => DB.BuildSchedules_GetBuildSchedule(BuildSchedule_Id);
    public DataRow ExecuteDataRow() => ResultForms.Row(this.Execute());
}
