namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The schedule, then the values it gives the build variables.</summary>
    private static string[] BuildSchedules_GetBuildSchedule =>
    [
"""
SELECT *
  FROM "BuildSchedules_Extended"
 WHERE "Schedule_Id" = "@BuildSchedule_Id";
""",
"""
SELECT *
  FROM "BuildScheduleVariableDefinitions_Extended"
 WHERE "Schedule_Id" = "@BuildSchedule_Id"
 ORDER BY "Variable_Name";
"""
    ];
}
