namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The action group, then the deployment plans' links to it.</summary>
    private static string[] Plans_GetActionGroup =>
    [
"""
SELECT *
  FROM "ActionGroups"
 WHERE "ActionGroup_Id" = "@ActionGroup_Id";
""",
"""
SELECT "DeploymentPlanActionGroup_Id", "DeploymentPlan_Id"
  FROM "DeploymentPlanActionGroups"
 WHERE "ActionGroup_Id" = "@ActionGroup_Id"
 ORDER BY "DeploymentPlanActionGroup_Id";
"""
    ];
}
