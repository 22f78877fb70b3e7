namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The deployment plans (with IncludeGlobal_Indicator, the global ones too), then the applications' uses of them.</summary>
    private static string[] Plans_GetDeploymentPlans =>
    [
"""
SELECT *
  FROM "DeploymentPlans"
 WHERE "Application_Id" IS NOT NULL OR "@IncludeGlobal_Indicator"
 ORDER BY "DeploymentPlan_Id";
""",
"""
SELECT *
  FROM "ApplicationDeploymentPlans"
 ORDER BY "Application_Name", "DeploymentPlan_Id";
"""
    ];

    /// <summary>The deployment plan, its action groups in order, their actions, then the applications' uses of it.</summary>
    private static string[] Plans_GetDeploymentPlan =>
    [
"""
SELECT *
  FROM "DeploymentPlans"
 WHERE "DeploymentPlan_Id" = "@Plan_Id";
""",
"""
SELECT *
  FROM "DeploymentPlanActionGroups_Extended"
 WHERE "DeploymentPlan_Id" = "@Plan_Id"
 ORDER BY "DeploymentPlanActionGroup_Sequence";
""",
"""
SELECT A.*
  FROM "ActionGroupActions_Extended" A
 WHERE A."ActionGroup_Id" IN (SELECT "ActionGroup_Id" FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlan_Id" = "@Plan_Id")
 ORDER BY A."ActionGroup_Id", A."Action_Sequence";
""",
"""
SELECT *
  FROM "ApplicationDeploymentPlans"
 WHERE "DeploymentPlan_Id" = "@Plan_Id";
"""
    ];

    /// <summary>The plan's action group, its actions in order, then the applications' uses of its plan.</summary>
    private static string[] Plans_GetDeploymentPlanActionGroup =>
    [
"""
SELECT *
  FROM "DeploymentPlanActionGroups_Extended"
 WHERE "DeploymentPlanActionGroup_Id" = "@DeploymentPlanActionGroup_Id";
""",
"""
SELECT A.*
  FROM "ActionGroupActions_Extended" A
  JOIN "DeploymentPlanActionGroups" G ON G."ActionGroup_Id" = A."ActionGroup_Id"
 WHERE G."DeploymentPlanActionGroup_Id" = "@DeploymentPlanActionGroup_Id"
 ORDER BY A."Action_Sequence";
""",
"""
SELECT P.*
  FROM "ApplicationDeploymentPlans" P
  JOIN "DeploymentPlanActionGroups" G ON G."DeploymentPlan_Id" = P."DeploymentPlan_Id"
 WHERE G."DeploymentPlanActionGroup_Id" = "@DeploymentPlanActionGroup_Id";
"""
    ];
}
