-- The older build execution log page reads an execution's log as plan actions (each log scope, with the
-- scope it runs in as its action group) and each action's variables: here from the scoped execution logs
-- and the execution's variables. Each scope gets an id of its own, the older plan action id.

ALTER TABLE "ScopedExecutionLogs" ADD COLUMN "ScopedExecutionLog_Id" serial UNIQUE;

-- ShowVariableValues_Indicator also returns the debug entries (level 0).
CREATE FUNCTION "Builds_GetExecutionLog"("Execution_Id" integer, "PlanActionGroup_Id" integer, "Action_Sequence" integer, "Server_Id" integer,
    "ShowVariableValues_Indicator" boolean, "BuildExecution_PlanAction_Id" integer)
RETURNS TABLE ("Original_PlanActionGroup_Id" integer, "PlanExecution_Sequence" integer, "ActionGroup_Name" text, "Deployable_Name" varchar,
    "Original_Action_Sequence" integer, "ExecutionAction_Description" text, "BuildExecution_PlanAction_Id" integer,
    "LogEntry_Level" integer, "LogEntry_Text" text)
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(S."Parent_Scope_Sequence", S."Scope_Sequence"), COALESCE(S."Parent_Scope_Sequence", S."Scope_Sequence"),
           convert_from(P."Scope_Name", 'UTF8'), NULL::varchar,
           S."Scope_Sequence", convert_from(S."Scope_Name", 'UTF8'), S."ScopedExecutionLog_Id",
           L."LogEntry_Level", convert_from(L."LogEntry_Text", 'UTF8')
      FROM "ScopedExecutionLogEntries" L
           JOIN "ScopedExecutionLogs" S ON S."Execution_Id" = L."Execution_Id" AND S."Scope_Sequence" = L."Scope_Sequence"
           LEFT JOIN "ScopedExecutionLogs" P ON P."Execution_Id" = S."Execution_Id" AND P."Scope_Sequence" = S."Parent_Scope_Sequence"
           JOIN "Executions" X ON X."Execution_Id" = L."Execution_Id"
     WHERE L."Execution_Id" = $1
       AND ($2 IS NULL OR COALESCE(S."Parent_Scope_Sequence", S."Scope_Sequence") = $2)
       AND ($3 IS NULL OR S."Scope_Sequence" = $3)
       AND ($4 IS NULL OR X."Server_Id" = $4)
       AND ($6 IS NULL OR S."ScopedExecutionLog_Id" = $6)
       AND (COALESCE($5, FALSE) OR L."LogEntry_Level" > 0)
     ORDER BY S."Scope_Sequence", L."LogEntry_Sequence"
$$;

-- The variables of the plan action's execution; without IncludeSensitive_Indicator the sensitive ones are left out.
CREATE FUNCTION "BuildExecutionPlanAction_GetVariableValues"("BuildExecution_PlanAction_Id" integer, "IncludeSensitive_Indicator" boolean)
RETURNS TABLE ("Variable_Name" varchar, "Value_Text" text)
LANGUAGE sql STABLE AS $$
    SELECT V."Variable_Name", convert_from(V."Variable_Value", 'UTF8')
      FROM "ScopedExecutionLogs" S
           JOIN "ExecutionVariables" V ON V."Execution_Id" = S."Execution_Id"
     WHERE S."ScopedExecutionLog_Id" = $1 AND (COALESCE($2, FALSE) OR NOT V."Sensitive_Indicator")
     ORDER BY V."Variable_Name"
$$;
