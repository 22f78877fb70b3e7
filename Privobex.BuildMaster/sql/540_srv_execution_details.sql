-- The older execution details page reads an execution's plans and plan actions: here from the scoped
-- execution logs, as Builds_GetExecutionLog reads them (a top-level scope is a plan, each scope an action of
-- the plan it runs in (a plan with actions is no action itself), with ScopedExecutionLog_Id as its plan action id). A scope that logged an error failed.

CREATE FUNCTION "Builds_GetExecutionPlans"("Execution_Id" integer)
RETURNS TABLE ("Execution_Id" integer, "Original_PlanActionGroup_Id" integer, "ActionGroup_Name" text, "Deployable_Name" varchar,
    "AllPlanActions_Succeeded_Indicator" boolean)
LANGUAGE sql STABLE AS $$
    SELECT P."Execution_Id", P."Scope_Sequence", convert_from(P."Scope_Name", 'UTF8'), NULL::varchar,
           NOT EXISTS (SELECT 1 FROM "ScopedExecutionLogs" S
                        WHERE S."Execution_Id" = P."Execution_Id"
                          AND COALESCE(S."Parent_Scope_Sequence", S."Scope_Sequence") = P."Scope_Sequence"
                          AND COALESCE(S."HighestLogEntry_Level", 0) >= 30)
      FROM "ScopedExecutionLogs" P
     WHERE P."Execution_Id" = $1 AND P."Parent_Scope_Sequence" IS NULL
     ORDER BY P."Scope_Sequence"
$$;

CREATE FUNCTION "Builds_GetExecutionPlanActions"("Execution_Id" integer)
RETURNS TABLE ("Execution_Id" integer, "Original_PlanActionGroup_Id" integer, "Original_Action_Sequence" integer,
    "ExecutionAction_Description" text, "Original_Server_Name" varchar, "BuildExecution_PlanAction_Id" integer,
    "ExecutionStatus_Name" text, "WarningLogEntry_Indicator" boolean, "ExecutionStarted_Date" timestamptz,
    "ExecutionEnded_Date" timestamptz, "HasTestResults_Indicator" boolean)
LANGUAGE sql STABLE AS $$
    SELECT S."Execution_Id", COALESCE(S."Parent_Scope_Sequence", S."Scope_Sequence"), S."Scope_Sequence",
           convert_from(S."Scope_Name", 'UTF8'), SV."Server_Name", S."ScopedExecutionLog_Id",
           CASE WHEN S."End_Date" IS NULL THEN 'Executing' WHEN COALESCE(S."HighestLogEntry_Level", 0) >= 30 THEN 'Failed' ELSE 'Succeeded' END,
           COALESCE(S."HighestLogEntry_Level", 0) = 20, S."Start_Date", S."End_Date", FALSE
      FROM "ScopedExecutionLogs" S
           JOIN "Executions" X ON X."Execution_Id" = S."Execution_Id"
           LEFT JOIN "Servers" SV ON SV."Server_Id" = X."Server_Id"
     WHERE S."Execution_Id" = $1
       AND (S."Parent_Scope_Sequence" IS NOT NULL
            OR NOT EXISTS (SELECT 1 FROM "ScopedExecutionLogs" C WHERE C."Execution_Id" = S."Execution_Id" AND C."Parent_Scope_Sequence" = S."Scope_Sequence"))
     ORDER BY S."Scope_Sequence"
$$;
