namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The workflow, then its steps in order.</summary>
    private static string[] Workflows_GetWorkflow =>
    [
"""
SELECT *
  FROM "Workflows_Extended"
 WHERE "Workflow_Id" = "@Workflow_Id";
""",
"""
SELECT *
  FROM "WorkflowSteps_Extended"
 WHERE "Workflow_Id" = "@Workflow_Id"
 ORDER BY "Step_Sequence";
"""
    ];

    /// <summary>The global workflows (the inactive ones too when asked), then their steps in order.</summary>
    private static string[] Workflows_GetGlobalWorkflows =>
    [
"""
SELECT *
  FROM "Workflows_Extended"
 WHERE "Global_Indicator" AND ("Active_Indicator" OR COALESCE("@IncludeInactive_Indicator", FALSE))
 ORDER BY "Workflow_Name";
""",
"""
SELECT S.*
  FROM "WorkflowSteps_Extended" S
  JOIN "Workflows" W ON W."Workflow_Id" = S."Workflow_Id"
 WHERE W."Global_Indicator" AND (W."Active_Indicator" OR COALESCE("@IncludeInactive_Indicator", FALSE))
 ORDER BY S."Workflow_Id", S."Step_Sequence";
"""
    ];
}
