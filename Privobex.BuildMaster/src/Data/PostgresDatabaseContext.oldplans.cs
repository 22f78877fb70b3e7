namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The placement of an action group in an application's environment, then its group's actions in order.</summary>
    private static string[] Plans_GetPlanActionGroup =>
    [
"""
SELECT *
  FROM "PlanActionGroups_Extended"
 WHERE "PlanActionGroup_Id" = "@PlanActionGroup_Id";
""",
"""
SELECT *
  FROM "PlanActions_Extended"
 WHERE "PlanActionGroup_Id" = "@PlanActionGroup_Id"
 ORDER BY "Action_Sequence";
"""
    ];
}
