-- A change script that was run directly against a database provider, recorded as a completed
-- execution of it (the oldest change script page runs the script itself, then logs the result).

CREATE FUNCTION "DatabaseChangeScripts_LogExecution"("Script_Id" integer, "Success_Indicator" boolean, "Log_Text" text,
    "Execution_Id" integer, "DatabaseConnection_Id" integer, INOUT "ScriptExecution_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    "ScriptExecution_Id" := $4;
    IF "ScriptExecution_Id" IS NULL THEN
        INSERT INTO "Executions" ("ExecutionMode_Code", "ExecutionRunState_Code", "ExecutionStatus_Code", "End_Date",
            "DatabaseConnection_Id", "Application_Id", "CreatedBy_User_Name")
        SELECT 'D', 'C', CASE WHEN $2 THEN 'S' ELSE 'E' END, now(), $5, S."Application_Id", "Session_GetUserName"()
          FROM "DatabaseChangeScripts" S WHERE S."Script_Id" = $1
        RETURNING "Execution_Id" INTO "ScriptExecution_Id";
    END IF;
    INSERT INTO "DatabaseChangeScriptExecutions" ("Execution_Id", "Script_Id", "DatabaseConnection_Id", "Success_Indicator", "Log_Text",
        "ExecutedBy_User_Name", "ExecutedOn_Date")
    VALUES ("ScriptExecution_Id", $1, $5, $2, $3, "Session_GetUserName"(), now());
END $$;
