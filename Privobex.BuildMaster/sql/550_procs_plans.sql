-- The older calls of deployment plans and workflow steps: a plan's OtterScript saved (or, with none, cleared so
-- the plan's action groups stand again), and the steps of an application's workflows with the plans they run.

CREATE PROCEDURE "Plans_SetOtterScript"("DeploymentPlan_Id" integer, "OtterScript_Bytes" bytea)
LANGUAGE sql AS $$
    UPDATE "DeploymentPlans" P SET "OtterScript_Bytes" = $2 WHERE P."DeploymentPlan_Id" = $1
$$;

-- The steps (with a deployment plan) of the application's workflows, its own and the global ones assigned to it,
-- of inactive workflows too when asked; in workflow name and step order.
CREATE FUNCTION "Applications_GetWorkflowSteps"("Application_Id" integer, "IncludeInactive_Indicator" boolean)
RETURNS SETOF "ApplicationDeploymentPlans"
LANGUAGE sql STABLE AS $$
    SELECT A."Application_Id", A."Application_Name", DP."DeploymentPlan_Id", DP."DeploymentPlan_Name", S."Environment_Id", E."Environment_Name",
           W."Workflow_Id", W."Workflow_Name", S."Step_Sequence"
      FROM "Applications" A
      JOIN "Workflows" W ON W."Application_Id" = A."Application_Id"
                         OR EXISTS (SELECT 1 FROM "ApplicationWorkflows" AW WHERE AW."Workflow_Id" = W."Workflow_Id" AND AW."Application_Id" = A."Application_Id")
      JOIN "WorkflowSteps" S ON S."Workflow_Id" = W."Workflow_Id"
      JOIN "Environments" E ON E."Environment_Id" = S."Environment_Id"
      JOIN "DeploymentPlans" DP ON DP."DeploymentPlan_Id" = S."DeploymentPlan_Id"
     WHERE A."Application_Id" = $1 AND (COALESCE($2, FALSE) OR W."Active_Indicator")
     ORDER BY W."Workflow_Name", S."Step_Sequence"
$$;

-- The actions of the placements (540_oldplans_action_groups.sql) in the environment the build's latest execution
-- runs in, in order, each with that execution's status (the schema keeps no progress per action) and its latest
-- log entry.
CREATE FUNCTION "Plans_GetActionsInProgress"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar)
RETURNS TABLE ("Execution_Id" integer, "Environment_Id" integer, "Plan_Id" integer, "PlanActionGroup_Id" integer,
    "PlanActionGroup_Sequence" integer, "ActionGroup_Name" varchar, "Deployable_Name" varchar, "Action_Sequence" integer,
    "Action_Description" text, "Action_Configuration" text, "Server_Name" varchar, "ExecutionStatus_Name" text,
    "BuildExecutionStatus_Name" text, "Latest_LogEntry_Text" text)
LANGUAGE sql STABLE AS $$
    SELECT X."Execution_Id", X."Environment_Id", G."Plan_Id", G."PlanActionGroup_Id", G."PlanActionGroup_Sequence", G."ActionGroup_Name",
           G."Deployable_Name", A."Action_Sequence", A."Action_Description", A."Action_Configuration", A."Server_Name",
           X."ExecutionStatus_Name", X."ExecutionStatus_Name",
           (SELECT convert_from(L."LogEntry_Text", 'UTF8') FROM "ScopedExecutionLogEntries" L WHERE L."Execution_Id" = X."Execution_Id"
             ORDER BY L."LogEntry_Date" DESC, L."Scope_Sequence" DESC, L."LogEntry_Sequence" DESC LIMIT 1)
      FROM (SELECT * FROM "BuildExecutions_Extended" BX
             WHERE BX."Application_Id" = $1 AND BX."Release_Number" = $2 AND BX."Build_Number" = $3
             ORDER BY BX."Execution_Id" DESC LIMIT 1) X
      JOIN "PlanActionGroups_Extended" G ON G."Application_Id" = X."Application_Id" AND G."Environment_Id" = X."Environment_Id"
      JOIN "PlanActions_Extended" A ON A."PlanActionGroup_Id" = G."PlanActionGroup_Id"
     ORDER BY G."PlanActionGroup_Sequence", A."Action_Sequence"
$$;
