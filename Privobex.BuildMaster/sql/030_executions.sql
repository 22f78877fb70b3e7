-- Executions (builds, deployments, triggers, listeners, manual and system jobs) and their logs
-- (the Executions table is in 001_tables.sql, which Builds_Extended reads).

CREATE TABLE "ExecutionVariables" (
    "Execution_Id" integer NOT NULL REFERENCES "Executions" ON DELETE CASCADE,
    "Variable_Name" varchar NOT NULL,
    "Variable_Value" bytea,
    "ValueType_Code" char(1) NOT NULL DEFAULT 'S',
    "Sensitive_Indicator" boolean NOT NULL DEFAULT FALSE,
    "EvaluateVariables_Indicator" boolean NOT NULL DEFAULT FALSE,
    PRIMARY KEY ("Execution_Id", "Variable_Name")
);

CREATE TABLE "ScopedExecutionLogs" (
    "Execution_Id" integer NOT NULL REFERENCES "Executions" ON DELETE CASCADE,
    "Scope_Sequence" integer NOT NULL,
    "Parent_Scope_Sequence" integer,
    "Scope_Name" bytea NOT NULL,
    "Start_Date" timestamptz NOT NULL DEFAULT now(),
    "End_Date" timestamptz,
    "HighestLogEntry_Level" integer,
    PRIMARY KEY ("Execution_Id", "Scope_Sequence")
);

CREATE TABLE "ScopedExecutionLogEntries" (
    "Execution_Id" integer NOT NULL,
    "Scope_Sequence" integer NOT NULL,
    "LogEntry_Sequence" integer NOT NULL,
    "LogEntry_Level" integer NOT NULL,
    "LogEntry_Text" bytea NOT NULL,
    "LogEntry_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Execution_Id", "Scope_Sequence", "LogEntry_Sequence"),
    FOREIGN KEY ("Execution_Id", "Scope_Sequence") REFERENCES "ScopedExecutionLogs" ON DELETE CASCADE
);

CREATE TABLE "ManualActions" (
    "Execution_Id" integer NOT NULL REFERENCES "Executions" ON DELETE CASCADE,
    "ManualAction_Sequence" integer NOT NULL,
    "AssignedTo_Principal_Name" varchar,
    "Task_Name" varchar,
    "Task_Description" text,
    "CompletedBy_User_Name" varchar,
    "Completed_Date" timestamptz,
    PRIMARY KEY ("Execution_Id", "ManualAction_Sequence")
);

CREATE VIEW "Executions_Extended" AS
SELECT X."Execution_Id", X."ExecutionMode_Code", X."ExecutionRunState_Code", X."ExecutionStatus_Code", X."Start_Date", X."End_Date",
       X."Build_Id", X."Promotion_Id", X."Environment_Id", X."Server_Id", X."Plan_Name", X."PipelineStageTarget_Index",
       X."PipelineStageDeploymentExecution_Id", X."ExecutionType_Name", X."Execution_Configuration", X."PlanText_Bytes", X."EventOccurrence_Id", X."RetentionPolicy_Id",
       X."RepositoryMonitor_Id", X."Simulation_Indicator", X."AssignClusterNode_Indicator", X."ClusterNode_Id", X."CreatedBy_User_Name", X."CreatedOn_Date",
       X."CanceledBy_User_Name", X."CanceledOn_Date",
       COALESCE(X."Application_Id", B."Application_Id") AS "Application_Id", A."Application_Name", E."Environment_Name",
       B."Build_Number", B."Release_Id", R."Release_Number", R."Release_Name", BP."PipelineStage_Name"
  FROM "Executions" X
       LEFT JOIN "Builds" B ON B."Build_Id" = X."Build_Id"
       LEFT JOIN "Releases" R ON R."Release_Id" = B."Release_Id"
       LEFT JOIN "Applications" A ON A."Application_Id" = COALESCE(X."Application_Id", B."Application_Id")
       LEFT JOIN "Environments" E ON E."Environment_Id" = X."Environment_Id"
       LEFT JOIN "BuildPromotions" BP ON BP."Promotion_Id" = X."Promotion_Id";

CREATE VIEW "Executions_Related" AS
SELECT X.*, X."ExecutionType_Name" AS "ManualExecutionType_Name", X."Execution_Configuration" AS "ManualExecution_Configuration"
  FROM "Executions_Extended" X;

CREATE VIEW "BuildExecutions_Extended" AS
SELECT X."Execution_Id", X."Build_Id", X."Promotion_Id", X."Environment_Id", X."Environment_Name", X."Plan_Name",
       B."Application_Id", X."Application_Name", X."Build_Number", X."Release_Id", X."Release_Number", X."Release_Name",
       X."PipelineStage_Name", X."PipelineStageTarget_Index", X."PipelineStageDeploymentExecution_Id", X."ExecutionMode_Code",
       X."Start_Date" AS "ExecutionStart_Date", X."End_Date" AS "ExecutionEnded_Date",
       X."ExecutionRunState_Code", X."ExecutionStatus_Code",
       CASE WHEN X."ExecutionRunState_Code" <> 'C' THEN 'Executing'
            WHEN X."ExecutionStatus_Code" = 'E' THEN 'Failed' WHEN X."ExecutionStatus_Code" = 'W' THEN 'Warned' ELSE 'Succeeded' END AS "ExecutionStatus_Name",
       X."ExecutionStatus_Code" = 'W' AS "WarningLogEntry_Indicator", TRUE AS "UseNewExecutionLog_Indicator",
       X."CreatedBy_User_Name", X."CreatedOn_Date", X."CanceledBy_User_Name", X."CanceledOn_Date"
  FROM "Executions_Extended" X JOIN "Builds" B ON B."Build_Id" = X."Build_Id";

CREATE VIEW "PipelineStageTargetExecutions_Extended" AS
SELECT BX.*, B."BuildStatus_Name", B."Pipeline_Name", BP."Promoted_Date", BP."PromotionStatus_Name"
  FROM "BuildExecutions_Extended" BX
       JOIN "Builds" B ON B."Build_Id" = BX."Build_Id"
       LEFT JOIN "BuildPromotions" BP ON BP."Promotion_Id" = BX."Promotion_Id"
 WHERE BX."ExecutionMode_Code" = 'B';

CREATE VIEW "PipelineStageDeploymentExecutions_Extended" AS
SELECT BX.*, B."Pipeline_Name"
  FROM "BuildExecutions_Extended" BX JOIN "Builds" B ON B."Build_Id" = BX."Build_Id"
 WHERE BX."ExecutionMode_Code" = 'S';

CREATE VIEW "BuildCompletionExecutions_Extended" AS
SELECT * FROM "BuildExecutions_Extended" WHERE "ExecutionMode_Code" = 'P';

CREATE VIEW "ManualExecutions_Extended" AS
SELECT * FROM "Executions_Extended" WHERE "ExecutionMode_Code" = 'M';

CREATE VIEW "ManualActionsInProgress_Extended" AS
SELECT MA.*, X."Application_Id", X."Application_Name", X."Build_Id", X."Build_Number", X."Release_Id", X."Release_Number", X."Release_Name", X."Environment_Name"
  FROM "ManualActions" MA JOIN "Executions_Extended" X ON X."Execution_Id" = MA."Execution_Id"
 WHERE MA."CompletedBy_User_Name" IS NULL AND X."ExecutionRunState_Code" <> 'C';

-- Variables_Table: [{"Variable_Name", "Variable_Value" (base64), "ValueType_Code", "Sensitive_Indicator", "EvaluateVariables_Indicator"}]
CREATE PROCEDURE "Executions_SetVariables"("Execution_Id" integer, "Variables_Table" jsonb)
LANGUAGE sql AS $$
    INSERT INTO "ExecutionVariables" ("Execution_Id", "Variable_Name", "Variable_Value", "ValueType_Code", "Sensitive_Indicator", "EvaluateVariables_Indicator")
    SELECT $1, v->>'Variable_Name', decode(v->>'Variable_Value', 'base64'), COALESCE(v->>'ValueType_Code', 'S'),
           COALESCE(v->>'Sensitive_Indicator', 'N') IN ('Y', 'true'), COALESCE(v->>'EvaluateVariables_Indicator', 'N') IN ('Y', 'true')
      FROM jsonb_array_elements(COALESCE($2, '[]'::jsonb)) v
$$;

-- Creating executions
CREATE FUNCTION "Executions_CreateBuildExecution"("Build_Id" integer, "Script_Name" varchar, "Server_Id" integer, "Start_Date" timestamptz,
    "Variables_Table" jsonb, "AssignClusterNode_Indicator" boolean, INOUT "Execution_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "Executions" ("ExecutionMode_Code", "Build_Id", "Plan_Name", "Server_Id", "Start_Date", "AssignClusterNode_Indicator", "CreatedBy_User_Name")
    VALUES ('H', $1, $2, $3, COALESCE($4, now()), COALESCE($6, TRUE), "Session_GetUserName"())
    RETURNING "Execution_Id" INTO "Execution_Id";
    CALL "Executions_SetVariables"("Execution_Id", $5);
END $$;

CREATE FUNCTION "Executions_CreateBuildCompletionExecution"("Build_Id" integer, "Start_Date" timestamptz, "AssignClusterNode_Indicator" boolean, INOUT "Execution_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Executions" ("ExecutionMode_Code", "Build_Id", "Start_Date", "AssignClusterNode_Indicator", "CreatedBy_User_Name")
    VALUES ('P', $1, COALESCE($2, now()), COALESCE($3, TRUE), "Session_GetUserName"())
    RETURNING "Execution_Id"
$$;

CREATE FUNCTION "Executions_CreateBuildTriggerExecution"("Plan_Name" varchar, "Application_Id" integer, "RepositoryMonitor_Id" integer,
    "AssignClusterNode_Indicator" boolean, INOUT "Execution_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Executions" ("ExecutionMode_Code", "Plan_Name", "Application_Id", "RepositoryMonitor_Id", "AssignClusterNode_Indicator", "CreatedBy_User_Name")
    VALUES ('T', $1, $2, $3, COALESCE($4, TRUE), "Session_GetUserName"())
    RETURNING "Execution_Id"
$$;

CREATE FUNCTION "Executions_CreateEventListenerExecution"("PlanText_Bytes" bytea, "EventOccurrence_Id" integer, "AssignClusterNode_Indicator" boolean, INOUT "Execution_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Executions" ("ExecutionMode_Code", "PlanText_Bytes", "EventOccurrence_Id", "AssignClusterNode_Indicator", "CreatedBy_User_Name")
    VALUES ('E', $1, $2, COALESCE($3, TRUE), "Session_GetUserName"())
    RETURNING "Execution_Id"
$$;

CREATE FUNCTION "Executions_CreateManualExecution"("ExecutionType_Name" varchar, "Execution_Configuration" xml, "AssignClusterNode_Indicator" boolean, INOUT "Execution_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Executions" ("ExecutionMode_Code", "ExecutionType_Name", "Execution_Configuration", "AssignClusterNode_Indicator", "CreatedBy_User_Name")
    VALUES ('M', $1, $2, COALESCE($3, TRUE), "Session_GetUserName"())
    RETURNING "Execution_Id"
$$;

CREATE FUNCTION "Executions_CreateRetentionPolicyExecution"("RetentionPolicy_Id" integer, "Simulation_Indicator" boolean, "AssignClusterNode_Indicator" boolean, INOUT "Execution_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Executions" ("ExecutionMode_Code", "RetentionPolicy_Id", "Simulation_Indicator", "AssignClusterNode_Indicator", "CreatedBy_User_Name")
    VALUES ('R', $1, COALESCE($2, FALSE), COALESCE($3, TRUE), "Session_GetUserName"())
    RETURNING "Execution_Id"
$$;

CREATE FUNCTION "Executions_CreatePipelineStageDeploymentExecution"("Promotion_Id" integer, "Start_Date" timestamptz, "Variables_Table" jsonb,
    "AssignClusterNode_Indicator" boolean, INOUT "Execution_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "Executions" ("ExecutionMode_Code", "Promotion_Id", "Build_Id", "Start_Date", "AssignClusterNode_Indicator", "CreatedBy_User_Name")
    SELECT 'S', $1, BP."Build_Id", COALESCE($2, now()), COALESCE($4, TRUE), "Session_GetUserName"() FROM "BuildPromotions" BP WHERE BP."Promotion_Id" = $1
    RETURNING "Execution_Id" INTO "Execution_Id";
    IF "Execution_Id" IS NULL THEN
        RAISE EXCEPTION 'Promotion % not found.', $1 USING ERRCODE = 'foreign_key_violation';
    END IF;
    CALL "Executions_SetVariables"("Execution_Id", $3);
END $$;

-- Promotions of a build to a pipeline stage, and the executions that deploy them
CREATE VIEW "BuildPromotions_Extended" AS
SELECT BP.*, BP."PromotedBy_User_Name" AS "PromotedBy_Name", B."Build_Number", B."Application_Id", B."Release_Id", R."Release_Number", B."Pipeline_Name"
  FROM "BuildPromotions" BP
       JOIN "Builds" B ON B."Build_Id" = BP."Build_Id"
       LEFT JOIN "Releases" R ON R."Release_Id" = B."Release_Id";

CREATE FUNCTION "Builds_PromoteBuild"("Build_Id" integer, "Comments_Text" varchar, "ForcePromotion_Indicator" boolean,
    "PromoteTo_PipelineStage_Name" varchar, "SetFurthestStage_Indicator" boolean, INOUT "Promotion_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "BuildPromotions" ("Build_Id", "PipelineStage_Name", "Comments_Text", "Forced_Indicator", "PromotedBy_User_Name")
    VALUES ($1, $4, $2, COALESCE($3, FALSE), "Session_GetUserName"())
    RETURNING "Promotion_Id" INTO "Promotion_Id";
    IF COALESCE($5, TRUE) THEN
        UPDATE "Builds" B SET "Furthest_PipelineStage_Name" = $4 WHERE B."Build_Id" = $1;
    END IF;
    DELETE FROM "BuildPromotionsScheduled" S WHERE S."Build_Id" = $1 AND S."PipelineStage_Name" = $4;
END $$;

CREATE PROCEDURE "Builds_CompletePromotion"("Promotion_Id" integer, "PromotionStatus_Name" varchar, "StatusOverriddenReason_Text" varchar)
LANGUAGE sql AS $$
    UPDATE "BuildPromotions" BP
       SET "PromotionStatus_Name" = $2, "StatusOverriddenReason_Text" = $3,
           "StatusOverriddenBy_User_Name" = CASE WHEN $3 IS NOT NULL THEN "Session_GetUserName"() END,
           "StatusOverridden_Date" = CASE WHEN $3 IS NOT NULL THEN now() END
     WHERE BP."Promotion_Id" = $1
$$;

CREATE PROCEDURE "Builds_DeployBuild"("Build_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Builds" B SET "BuildStatus_Name" = 'Deployed' WHERE B."Build_Id" = $1;
    UPDATE "Releases" R SET "ReleaseStatus_Name" = 'Deployed' FROM "Builds" B WHERE B."Build_Id" = $1 AND R."Release_Id" = B."Release_Id";
$$;

CREATE FUNCTION "Builds_GetPromotion"("Promotion_Id" integer) RETURNS SETOF "BuildPromotions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildPromotions_Extended" P WHERE P."Promotion_Id" = $1 $$;

CREATE FUNCTION "Builds_GetPromotions"("Build_Id" integer) RETURNS SETOF "BuildPromotions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildPromotions_Extended" P WHERE P."Build_Id" = $1 ORDER BY P."Promoted_Date" $$;

CREATE FUNCTION "Builds_ExportPromotions"("Application_Id" integer) RETURNS SETOF "BuildPromotions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildPromotions_Extended" P WHERE P."Application_Id" = $1 ORDER BY P."Promotion_Id" $$;

CREATE FUNCTION "Builds_InitiateBuildExecution"("Promotion_Id" integer, "Plan_Name" varchar, "Start_Date" timestamptz, "Environment_Name" varchar,
    "PipelineStageTarget_Index" integer, "PipelineStageDeploymentExecution_Id" integer, INOUT "Execution_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Executions" ("ExecutionMode_Code", "Promotion_Id", "Build_Id", "Plan_Name", "Start_Date", "Environment_Id",
        "PipelineStageTarget_Index", "PipelineStageDeploymentExecution_Id", "CreatedBy_User_Name")
    SELECT 'B', $1, BP."Build_Id", $2, COALESCE($3, now()), (SELECT E."Environment_Id" FROM "Environments" E WHERE E."Environment_Name" = $4),
           $5, $6, "Session_GetUserName"()
      FROM "BuildPromotions" BP WHERE BP."Promotion_Id" = $1
    RETURNING "Execution_Id"
$$;

CREATE FUNCTION "Builds_ImportBuildExecution"("Start_Date" timestamptz, "End_Date" timestamptz, "ExecutionStatus_Code" char, "ExecutionRunState_Code" char,
    "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz, "CanceledBy_User_Name" varchar, "CanceledOn_Date" timestamptz,
    "Environment_Id" integer, "Promotion_Id" integer, "Plan_Name" varchar, "PipelineStageTarget_Index" integer, INOUT "Execution_Id" integer)
LANGUAGE sql AS $$
    -- An execution with no target index is a stage deployment; a target execution goes under its promotion's stage
    -- deployment imported last (the export writes executions oldest first).
    INSERT INTO "Executions" ("ExecutionMode_Code", "Start_Date", "End_Date", "ExecutionStatus_Code", "ExecutionRunState_Code", "CreatedBy_User_Name",
        "CreatedOn_Date", "CanceledBy_User_Name", "CanceledOn_Date", "Environment_Id", "Promotion_Id", "Build_Id", "Plan_Name", "PipelineStageTarget_Index",
        "PipelineStageDeploymentExecution_Id")
    VALUES (CASE WHEN $12 IS NULL THEN 'S' ELSE 'B' END, $1, $2, $3, $4, $5, COALESCE($6, now()), $7, $8, $9, $10,
            (SELECT BP."Build_Id" FROM "BuildPromotions" BP WHERE BP."Promotion_Id" = $10), $11, $12,
            (SELECT max(S."Execution_Id") FROM "Executions" S WHERE $12 IS NOT NULL AND S."Promotion_Id" = $10 AND S."ExecutionMode_Code" = 'S'))
    RETURNING "Execution_Id"
$$;

-- Running executions
CREATE PROCEDURE "Executions_BeginExecution"("Execution_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Executions" X SET "ExecutionRunState_Code" = 'X', "Start_Date" = now() WHERE X."Execution_Id" = $1
$$;

CREATE PROCEDURE "Executions_CompleteExecution"("Execution_Id" integer, "ExecutionStatus_Code" char)
LANGUAGE sql AS $$
    UPDATE "Executions" X SET "ExecutionRunState_Code" = 'C', "ExecutionStatus_Code" = $2, "End_Date" = now() WHERE X."Execution_Id" = $1;
    UPDATE "BuildPromotions" BP SET "PromotionStatus_Name" = CASE WHEN $2 = 'E' THEN 'Failed' ELSE 'Completed' END
      FROM "Executions" X WHERE X."Execution_Id" = $1 AND X."ExecutionMode_Code" = 'S' AND BP."Promotion_Id" = X."Promotion_Id";
$$;

-- A pending execution is canceled at once; a running one is marked, and its runner stops it.
CREATE PROCEDURE "Executions_CancelExecution"("Execution_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Executions" X
       SET "CanceledBy_User_Name" = "Session_GetUserName"(), "CanceledOn_Date" = now(),
           "ExecutionRunState_Code" = CASE WHEN X."ExecutionRunState_Code" = 'P' THEN 'C' ELSE X."ExecutionRunState_Code" END,
           "ExecutionStatus_Code" = CASE WHEN X."ExecutionRunState_Code" = 'P' THEN 'E' ELSE X."ExecutionStatus_Code" END,
           "End_Date" = CASE WHEN X."ExecutionRunState_Code" = 'P' THEN now() ELSE X."End_Date" END
     WHERE X."Execution_Id" = $1 AND X."ExecutionRunState_Code" <> 'C'
$$;

-- Executions: [{"Execution_Id"}]
CREATE PROCEDURE "Executions_FailExecutions"("Executions" jsonb)
LANGUAGE sql AS $$
    UPDATE "Executions" X SET "ExecutionRunState_Code" = 'C', "ExecutionStatus_Code" = 'E', "End_Date" = now()
     WHERE X."Execution_Id" IN (SELECT (e->>'Execution_Id')::integer FROM jsonb_array_elements(COALESCE($1, '[]'::jsonb)) e)
$$;

-- Executions a node left running when its service stopped end in error when it starts again.
CREATE PROCEDURE "Executions_ServiceStartCleanup"("ClusterNode_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Executions" X SET "ExecutionRunState_Code" = 'C', "ExecutionStatus_Code" = 'E', "End_Date" = now()
     WHERE X."ExecutionRunState_Code" = 'X' AND X."ClusterNode_Id" IS NOT DISTINCT FROM $1
$$;

-- Pending executions that are due (claimed by the node, those queued with no node to assign too, as outside
-- high availability mode) and running ones of the node that were canceled.
CREATE FUNCTION "Executions_GetExecutionsToExecuteOrCancel"("ClusterNode_Id" integer) RETURNS SETOF "Executions_Extended"
LANGUAGE sql AS $$
    UPDATE "Executions" X SET "ClusterNode_Id" = $1
     WHERE X."ExecutionRunState_Code" = 'P' AND X."Start_Date" <= now() AND X."ClusterNode_Id" IS NULL;
    SELECT * FROM "Executions_Extended" X
     WHERE (X."ExecutionRunState_Code" = 'P' AND X."Start_Date" <= now() AND X."ClusterNode_Id" IS NOT DISTINCT FROM $1)
        OR (X."ExecutionRunState_Code" = 'X' AND X."CanceledOn_Date" IS NOT NULL AND X."ClusterNode_Id" IS NOT DISTINCT FROM $1)
     ORDER BY X."Execution_Id";
$$;

CREATE PROCEDURE "Executions_PurgeSystemExecutions"("KeepLastSystemExecutionCount" integer)
LANGUAGE sql AS $$
    DELETE FROM "Executions" X WHERE X."ExecutionMode_Code" IN ('M', 'R', 'T', 'E') AND X."ExecutionRunState_Code" = 'C'
       AND X."Execution_Id" NOT IN (SELECT K."Execution_Id" FROM "Executions" K WHERE K."ExecutionMode_Code" IN ('M', 'R', 'T', 'E')
                                     ORDER BY K."Execution_Id" DESC LIMIT $1)
$$;

-- Reading executions
CREATE FUNCTION "Executions_GetExecution"("Execution_Id" integer) RETURNS SETOF "Executions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Executions_Extended" X WHERE X."Execution_Id" = $1 $$;

-- The execution, its stage deployment (or itself when it is one) and that deployment's target executions
CREATE FUNCTION "Executions_GetExecutionAndRelated"("Execution_Id" integer) RETURNS SETOF "Executions_Related"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Executions_Related" X
     WHERE X."Execution_Id" = $1
        OR (SELECT COALESCE(E."PipelineStageDeploymentExecution_Id", E."Execution_Id") FROM "Executions" E WHERE E."Execution_Id" = $1)
           IN (X."Execution_Id", X."PipelineStageDeploymentExecution_Id")
$$;

CREATE FUNCTION "Executions_GetExecutions"("Execution_Count" integer, "ExecutionRunState_Code" char, "ExecutionStatus_Code" char) RETURNS SETOF "Executions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Executions_Extended" X
     WHERE ($2 IS NULL OR X."ExecutionRunState_Code" = $2) AND ($3 IS NULL OR X."ExecutionStatus_Code" = $3)
     ORDER BY X."Execution_Id" DESC LIMIT $1
$$;

CREATE FUNCTION "Executions_GetBuildExecution"("Execution_Id" integer) RETURNS SETOF "BuildExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

CREATE FUNCTION "Executions_GetManualExecution"("Execution_Id" integer) RETURNS SETOF "ManualExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ManualExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

CREATE FUNCTION "Executions_GetPipelineStageDeploymentExecution"("Execution_Id" integer) RETURNS SETOF "PipelineStageDeploymentExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "PipelineStageDeploymentExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

CREATE FUNCTION "Builds_GetBuildExecution"("Execution_Id" integer) RETURNS SETOF "BuildExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

CREATE FUNCTION "Builds_GetBuildExecutions"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "Build_Id" integer,
    "Execution_Count" integer, "ExecutionStatus_Code" char) RETURNS SETOF "BuildExecutions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildExecutions_Extended" X
     WHERE ($1 IS NULL OR X."Application_Id" = $1) AND ($2 IS NULL OR X."Release_Number" = $2) AND ($3 IS NULL OR X."Build_Number" = $3)
       AND ($4 IS NULL OR X."Build_Id" = $4) AND ($6 IS NULL OR X."ExecutionStatus_Code" = $6)
     ORDER BY X."Execution_Id" DESC LIMIT $5
$$;

CREATE FUNCTION "Builds_GetBuildCompletionExecution"("Execution_Id" integer) RETURNS SETOF "BuildCompletionExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildCompletionExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

CREATE FUNCTION "Builds_GetBuildCompletionExecutions"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "Build_Id" integer,
    "Execution_Count" integer, "ExecutionStatus_Code" char) RETURNS SETOF "BuildCompletionExecutions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildCompletionExecutions_Extended" X
     WHERE ($1 IS NULL OR X."Application_Id" = $1) AND ($2 IS NULL OR X."Release_Number" = $2) AND ($3 IS NULL OR X."Build_Number" = $3)
       AND ($4 IS NULL OR X."Build_Id" = $4) AND ($6 IS NULL OR X."ExecutionStatus_Code" = $6)
     ORDER BY X."Execution_Id" DESC LIMIT $5
$$;

CREATE FUNCTION "Builds_GetPipelineStageTargetExecution"("Execution_Id" integer) RETURNS SETOF "PipelineStageTargetExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "PipelineStageTargetExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

CREATE FUNCTION "Builds_GetStageTargetExecutions"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "Build_Id" integer,
    "PipelineStage_Name" varchar, "Execution_Count" integer, "ExecutionStatus_Code" char) RETURNS SETOF "PipelineStageTargetExecutions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "PipelineStageTargetExecutions_Extended" X
     WHERE ($1 IS NULL OR X."Application_Id" = $1) AND ($2 IS NULL OR X."Release_Number" = $2) AND ($3 IS NULL OR X."Build_Number" = $3)
       AND ($4 IS NULL OR X."Build_Id" = $4) AND ($5 IS NULL OR X."PipelineStage_Name" = $5) AND ($7 IS NULL OR X."ExecutionStatus_Code" = $7)
     ORDER BY X."Execution_Id" DESC LIMIT $6
$$;

CREATE FUNCTION "Builds_GetStageExecutions"("Build_Id" integer) RETURNS SETOF "PipelineStageDeploymentExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "PipelineStageDeploymentExecutions_Extended" X WHERE X."Build_Id" = $1 ORDER BY X."Execution_Id" $$;

CREATE FUNCTION "Builds_GetExecutionsInProgress"("Application_Id" integer) RETURNS SETOF "PipelineStageTargetExecutions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "PipelineStageTargetExecutions_Extended" X WHERE X."ExecutionRunState_Code" <> 'C' AND ($1 IS NULL OR X."Application_Id" = $1) ORDER BY X."Execution_Id"
$$;

CREATE FUNCTION "Builds_GetRecentDeployments"("Execution_Count" integer) RETURNS SETOF "PipelineStageTargetExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "PipelineStageTargetExecutions_Extended" X ORDER BY X."Execution_Id" DESC LIMIT $1 $$;

-- Execution logs: scopes, and entries in each scope
CREATE FUNCTION "Executions_CreateLogScope"("Execution_Id" integer, "Scope_Name" bytea, "Parent_Scope_Sequence" integer, "Start_Date" timestamptz,
    INOUT "Scope_Sequence" integer)
LANGUAGE sql AS $$
    INSERT INTO "ScopedExecutionLogs" ("Execution_Id", "Scope_Sequence", "Parent_Scope_Sequence", "Scope_Name", "Start_Date")
    SELECT $1, COALESCE(max(S."Scope_Sequence"), 0) + 1, $3, $2, COALESCE($4, now()) FROM "ScopedExecutionLogs" S WHERE S."Execution_Id" = $1
    RETURNING "Scope_Sequence"
$$;

CREATE PROCEDURE "Executions_CompleteLogScope"("Execution_Id" integer, "Scope_Sequence" integer, "End_Date" timestamptz, "HighestLogEntry_Level" integer,
    "SetHighest_Indicator" boolean)
LANGUAGE sql AS $$
    UPDATE "ScopedExecutionLogs" S
       SET "End_Date" = COALESCE($3, now()),
           "HighestLogEntry_Level" = CASE WHEN COALESCE($5, FALSE) THEN $4 ELSE GREATEST(S."HighestLogEntry_Level", $4) END
     WHERE S."Execution_Id" = $1 AND S."Scope_Sequence" = $2
$$;

CREATE PROCEDURE "Executions_ImportLogScope"("Execution_Id" integer, "Scope_Sequence" integer, "Parent_Scope_Sequence" integer, "Scope_Name" bytea,
    "Start_Date" timestamptz, "End_Date" timestamptz, "HighestLogEntry_Level" integer)
LANGUAGE sql AS $$
    INSERT INTO "ScopedExecutionLogs" VALUES ($1, $2, $3, $4, COALESCE($5, now()), $6, $7)
$$;

CREATE PROCEDURE "Executions_AddLogEntry"("Execution_Id" integer, "Scope_Sequence" integer, "LogEntry_Level" integer, "LogEntry_Text" bytea,
    "LogEntry_Date" timestamptz, "LogEntry_Sequence" integer)
LANGUAGE sql AS $$
    INSERT INTO "ScopedExecutionLogEntries" ("Execution_Id", "Scope_Sequence", "LogEntry_Sequence", "LogEntry_Level", "LogEntry_Text", "LogEntry_Date")
    VALUES ($1, $2,
            COALESCE($6, (SELECT COALESCE(max(L."LogEntry_Sequence"), 0) + 1 FROM "ScopedExecutionLogEntries" L WHERE L."Execution_Id" = $1 AND L."Scope_Sequence" = $2)),
            $3, $4, COALESCE($5, now()));
    UPDATE "ScopedExecutionLogs" S SET "HighestLogEntry_Level" = GREATEST(S."HighestLogEntry_Level", $3)
     WHERE S."Execution_Id" = $1 AND S."Scope_Sequence" = $2;
$$;

-- LogEntries_Table: [{"LogEntry_Sequence", "LogEntry_Level", "LogEntry_Text" (base64), "LogEntry_Date"}]; entries
-- without a sequence are numbered from Start_Sequence on.
CREATE PROCEDURE "Executions_AddLogEntries"("Execution_Id" integer, "Scope_Sequence" integer, "LogEntries_Table" jsonb, "Start_Sequence" integer)
LANGUAGE sql AS $$
    INSERT INTO "ScopedExecutionLogEntries" ("Execution_Id", "Scope_Sequence", "LogEntry_Sequence", "LogEntry_Level", "LogEntry_Text", "LogEntry_Date")
    SELECT $1, $2, COALESCE((e->>'LogEntry_Sequence')::integer, COALESCE($4, 1) + (n - 1)::integer), (e->>'LogEntry_Level')::integer,
           decode(COALESCE(e->>'LogEntry_Text', ''), 'base64'), COALESCE((e->>'LogEntry_Date')::timestamptz, now())
      FROM jsonb_array_elements(COALESCE($3, '[]'::jsonb)) WITH ORDINALITY AS t(e, n);
    UPDATE "ScopedExecutionLogs" S
       SET "HighestLogEntry_Level" = GREATEST(S."HighestLogEntry_Level",
           (SELECT max((e->>'LogEntry_Level')::integer) FROM jsonb_array_elements(COALESCE($3, '[]'::jsonb)) e))
     WHERE S."Execution_Id" = $1 AND S."Scope_Sequence" = $2;
$$;

-- LogEntries_Table: [{"Execution_Id", "Scope_Sequence", "LogEntry_Sequence", "LogEntry_Level", "LogEntry_Text" (base64), "LogEntry_Date"}]
CREATE PROCEDURE "Executions_ImportLogEntries"("LogEntries_Table" jsonb)
LANGUAGE sql AS $$
    INSERT INTO "ScopedExecutionLogEntries" ("Execution_Id", "Scope_Sequence", "LogEntry_Sequence", "LogEntry_Level", "LogEntry_Text", "LogEntry_Date")
    SELECT (e->>'Execution_Id')::integer, (e->>'Scope_Sequence')::integer, (e->>'LogEntry_Sequence')::integer, (e->>'LogEntry_Level')::integer,
           decode(COALESCE(e->>'LogEntry_Text', ''), 'base64'), COALESCE((e->>'LogEntry_Date')::timestamptz, now())
      FROM jsonb_array_elements(COALESCE($1, '[]'::jsonb)) e
$$;

CREATE FUNCTION "Executions_GetExecutionLogScopes"("Execution_Id" integer) RETURNS SETOF "ScopedExecutionLogs"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ScopedExecutionLogs" S WHERE S."Execution_Id" = $1 ORDER BY S."Scope_Sequence" $$;

-- Debug entries have level 0.
CREATE FUNCTION "Executions_GetLogEntries"("Execution_Id" integer, "Scope_Sequence" integer, "Minimum_Scope_HighestLogEntry_Level" integer,
    "IncludeDebug_Indicator" boolean) RETURNS SETOF "ScopedExecutionLogEntries"
LANGUAGE sql STABLE AS $$
    SELECT L.* FROM "ScopedExecutionLogEntries" L
           JOIN "ScopedExecutionLogs" S ON S."Execution_Id" = L."Execution_Id" AND S."Scope_Sequence" = L."Scope_Sequence"
     WHERE L."Execution_Id" = $1 AND ($2 IS NULL OR L."Scope_Sequence" = $2)
       AND ($3 IS NULL OR COALESCE(S."HighestLogEntry_Level", 0) >= $3)
       AND (COALESCE($4, FALSE) OR L."LogEntry_Level" > 0)
     ORDER BY L."Scope_Sequence", L."LogEntry_Sequence"
$$;

CREATE FUNCTION "Executions_GetPartialExecutionLog"("Execution_Id" integer, "Minimum_LogEntry_Sequence" integer, "IncludeDebug_Indicator" boolean,
    "Max_LogEntry_Count" integer) RETURNS SETOF "ScopedExecutionLogEntries"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ScopedExecutionLogEntries" L
     WHERE L."Execution_Id" = $1 AND L."LogEntry_Sequence" >= COALESCE($2, 0) AND (COALESCE($3, FALSE) OR L."LogEntry_Level" > 0)
     ORDER BY L."LogEntry_Sequence", L."Scope_Sequence" LIMIT $4
$$;

CREATE FUNCTION "Builds_PurgeExecutionLogs"("Build_Id" integer, "Environment_Id" integer, "PipelineStage_Name" varchar, "Before_Date" timestamptz,
    INOUT "LogMessagesDeleted_Count" bigint)
LANGUAGE sql AS $$
    WITH d AS (
        DELETE FROM "ScopedExecutionLogEntries" L USING "Executions_Extended" X
         WHERE X."Execution_Id" = L."Execution_Id" AND ($1 IS NULL OR X."Build_Id" = $1) AND ($2 IS NULL OR X."Environment_Id" = $2)
           AND ($3 IS NULL OR X."PipelineStage_Name" = $3) AND ($4 IS NULL OR X."Start_Date" < $4)
        RETURNING 1)
    SELECT count(*) FROM d
$$;

-- Manual actions of a running plan
CREATE FUNCTION "Executions_CreateOrUpdateManualAction"("Execution_Id" integer, "CompletedBy_User_Name" varchar, "AssignedTo_Principal_Name" varchar,
    "Task_Name" varchar, "Task_Description" text, INOUT "ManualAction_Sequence" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $6 IS NULL THEN
        INSERT INTO "ManualActions" ("Execution_Id", "ManualAction_Sequence", "AssignedTo_Principal_Name", "Task_Name", "Task_Description")
        SELECT $1, COALESCE(max(M."ManualAction_Sequence"), 0) + 1, $3, $4, $5 FROM "ManualActions" M WHERE M."Execution_Id" = $1
        RETURNING "ManualAction_Sequence" INTO "ManualAction_Sequence";
    ELSE
        UPDATE "ManualActions" M SET "CompletedBy_User_Name" = COALESCE($2, M."CompletedBy_User_Name"),
               "Completed_Date" = CASE WHEN $2 IS NOT NULL THEN now() ELSE M."Completed_Date" END,
               "AssignedTo_Principal_Name" = COALESCE($3, M."AssignedTo_Principal_Name"), "Task_Name" = COALESCE($4, M."Task_Name"),
               "Task_Description" = COALESCE($5, M."Task_Description")
         WHERE M."Execution_Id" = $1 AND M."ManualAction_Sequence" = $6;
    END IF;
END $$;

CREATE FUNCTION "Executions_IsManualActionComplete"("Execution_Id" integer, "ManualAction_Sequence" integer, INOUT "CompletedBy_User_Name" varchar)
LANGUAGE sql STABLE AS $$
    SELECT M."CompletedBy_User_Name" FROM "ManualActions" M WHERE M."Execution_Id" = $1 AND M."ManualAction_Sequence" = $2
$$;

CREATE FUNCTION "Executions_GetManualActionsInProgress"("Application_Id" integer, "AssignedTo_Principal_Name" varchar) RETURNS SETOF "ManualActionsInProgress_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ManualActionsInProgress_Extended" M
     WHERE ($1 IS NULL OR M."Application_Id" = $1) AND ($2 IS NULL OR M."AssignedTo_Principal_Name" = $2)
     ORDER BY M."Execution_Id", M."ManualAction_Sequence"
$$;
