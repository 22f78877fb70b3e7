-- Issues of an application's releases; database connections and the change scripts run against
-- them.

CREATE TABLE "Issues" (
    "Issue_Id" serial PRIMARY KEY,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Release_Id" integer REFERENCES "Releases" ON DELETE CASCADE,
    "Type_Text" varchar,
    "Title_Text" varchar,
    "Description_Text" text,
    "Closed_Indicator" boolean NOT NULL DEFAULT FALSE,
    "ClosedOn_Date" timestamptz,
    "OpenedOn_Original_Build_Number" varchar,
    "ClosedOn_Original_Build_Number" varchar,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "IssueTracker_IssueId_Text" varchar,
    "IssueTracker_IssueStatus_Text" varchar,
    "IssueTracker_LastSync_Date" timestamptz,
    "IssueTracker_IssueUrl_Text" varchar
);

CREATE TABLE "DatabaseConnections" (
    "DatabaseConnection_Id" serial PRIMARY KEY,
    "DatabaseConnection_Name" varchar NOT NULL,
    "DatabaseConnection_Description" text,
    "DatabaseConnection_Configuration" xml,
    "ExecuteOn_Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "RestrictEnvironment_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE TABLE "DatabaseChangeScripts" (
    "Script_Id" serial PRIMARY KEY,
    "Script_Guid" uuid NOT NULL DEFAULT md5(random()::text || clock_timestamp()::text)::uuid,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Release_Id" integer NOT NULL REFERENCES "Releases" ON DELETE CASCADE,
    "Script_Name" varchar NOT NULL,
    "Script_Text" text,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "Group_Name" varchar,
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "Deployable_Id" integer
);

ALTER TABLE "Executions" ADD "DatabaseConnection_Id" integer REFERENCES "DatabaseConnections" ON DELETE SET NULL;

CREATE TABLE "DatabaseChangeScriptExecutions" (
    "Execution_Id" integer NOT NULL REFERENCES "Executions" ON DELETE CASCADE,
    "Script_Id" integer NOT NULL REFERENCES "DatabaseChangeScripts" ON DELETE CASCADE,
    "DatabaseConnection_Id" integer REFERENCES "DatabaseConnections" ON DELETE SET NULL,
    "Success_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Log_Text" text,
    "ExecutedBy_User_Name" varchar,
    "ExecutedOn_Date" timestamptz,
    PRIMARY KEY ("Execution_Id", "Script_Id")
);

CREATE VIEW "Issues_Extended" AS
SELECT I.*, R."Release_Number", R."Release_Name", TRUE AS "BuildMasterIssue_Indicator"
  FROM "Issues" I LEFT JOIN "Releases" R ON R."Release_Id" = I."Release_Id";

CREATE VIEW "DatabaseConnections_Extended" AS
SELECT C.*, E."Environment_Name", A."Application_Name"
  FROM "DatabaseConnections" C
       LEFT JOIN "Environments" E ON E."Environment_Id" = C."Environment_Id"
       LEFT JOIN "Applications" A ON A."Application_Id" = C."Application_Id";

CREATE VIEW "DatabaseChangeScripts_Extended" AS
SELECT S.*, A."Application_Name", R."Release_Number", R."Release_Name", R."Release_Sequence" AS "Numeric_Release_Number"
  FROM "DatabaseChangeScripts" S
       JOIN "Applications" A ON A."Application_Id" = S."Application_Id"
       JOIN "Releases" R ON R."Release_Id" = S."Release_Id";

CREATE VIEW "DatabaseChangeScriptExecutions_Extended" AS
SELECT SX.*, S."Script_Name", S."Application_Id", A."Application_Name", R."Release_Number", R."Release_Name",
       C."Environment_Id", E."Environment_Name", C."DatabaseConnection_Id" AS "Provider_Id", C."DatabaseConnection_Name" AS "Provider_Name"
  FROM "DatabaseChangeScriptExecutions" SX
       JOIN "DatabaseChangeScripts" S ON S."Script_Id" = SX."Script_Id"
       JOIN "Applications" A ON A."Application_Id" = S."Application_Id"
       JOIN "Releases" R ON R."Release_Id" = S."Release_Id"
       LEFT JOIN "DatabaseConnections" C ON C."DatabaseConnection_Id" = SX."DatabaseConnection_Id"
       LEFT JOIN "Environments" E ON E."Environment_Id" = C."Environment_Id";

-- Issues
CREATE FUNCTION "Issues_CreateIssue"("Application_Id" integer, "Release_Id" integer, "Type_Text" varchar, "Title_Text" varchar, "Description_Text" text,
    "Closed_Indicator" boolean, "Build_Number" varchar, "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz, "IssueTracker_IssueId_Text" varchar,
    "IssueTracker_IssueStatus_Text" varchar, "IssueTracker_LastSync_Date" timestamptz, "IssueTracker_IssueUrl_Text" varchar, INOUT "Issue_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Issues" ("Application_Id", "Release_Id", "Type_Text", "Title_Text", "Description_Text", "Closed_Indicator", "ClosedOn_Date",
        "OpenedOn_Original_Build_Number", "CreatedBy_User_Name", "CreatedOn_Date", "IssueTracker_IssueId_Text", "IssueTracker_IssueStatus_Text",
        "IssueTracker_LastSync_Date", "IssueTracker_IssueUrl_Text")
    VALUES ($1, $2, $3, $4, $5, COALESCE($6, FALSE), CASE WHEN $6 THEN now() END, $7, COALESCE($8, "Session_GetUserName"()), COALESCE($9, now()),
        $10, $11, $12, $13)
    RETURNING "Issue_Id"
$$;

CREATE PROCEDURE "Issues_UpdateIssue"("Application_Id" integer, "Issue_Id" integer, "Release_Id" integer, "Type_Text" varchar, "Title_Text" varchar,
    "Description_Text" text, "Closed_Indicator" boolean, "IssueTracker_IssueStatus_Text" varchar, "IssueTracker_IssueUrl_Text" varchar,
    "IssueTracker_LastSync_Date" timestamptz)
LANGUAGE sql AS $$
    UPDATE "Issues" I
       SET "Release_Id" = COALESCE($3, I."Release_Id"), "Type_Text" = COALESCE($4, I."Type_Text"), "Title_Text" = COALESCE($5, I."Title_Text"),
           "Description_Text" = COALESCE($6, I."Description_Text"), "Closed_Indicator" = COALESCE($7, I."Closed_Indicator"),
           "ClosedOn_Date" = CASE WHEN $7 AND NOT I."Closed_Indicator" THEN now() WHEN NOT $7 THEN NULL ELSE I."ClosedOn_Date" END,
           "IssueTracker_IssueStatus_Text" = COALESCE($8, I."IssueTracker_IssueStatus_Text"),
           "IssueTracker_IssueUrl_Text" = COALESCE($9, I."IssueTracker_IssueUrl_Text"),
           "IssueTracker_LastSync_Date" = COALESCE($10, I."IssueTracker_LastSync_Date")
     WHERE I."Application_Id" = $1 AND I."Issue_Id" = $2
$$;

CREATE PROCEDURE "Issues_CloseIssue"("Application_Id" integer, "Issue_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Issues" I SET "Closed_Indicator" = TRUE, "ClosedOn_Date" = now() WHERE I."Application_Id" = $1 AND I."Issue_Id" = $2 AND NOT I."Closed_Indicator"
$$;

CREATE PROCEDURE "Issues_ReopenIssue"("Application_Id" integer, "Issue_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Issues" I SET "Closed_Indicator" = FALSE, "ClosedOn_Date" = NULL WHERE I."Application_Id" = $1 AND I."Issue_Id" = $2
$$;

CREATE PROCEDURE "Issues_DeleteIssue"("Application_Id" integer, "Issue_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Issues" I WHERE I."Application_Id" = $1 AND I."Issue_Id" = $2 $$;

CREATE FUNCTION "Issues_GetIssue"("Application_Id" integer, "Issue_Id" integer) RETURNS SETOF "Issues_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Issues_Extended" I WHERE ($1 IS NULL OR I."Application_Id" = $1) AND I."Issue_Id" = $2 $$;

CREATE FUNCTION "Issues_GetIssues"("Application_Id" integer, "Release_Id" integer) RETURNS SETOF "Issues_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Issues_Extended" I WHERE ($1 IS NULL OR I."Application_Id" = $1) AND ($2 IS NULL OR I."Release_Id" = $2) ORDER BY I."Issue_Id"
$$;

CREATE FUNCTION "Issues_GetIssueTypes"() RETURNS TABLE ("Type_Text" varchar)
LANGUAGE sql STABLE AS $$ SELECT DISTINCT I."Type_Text" FROM "Issues" I WHERE I."Type_Text" IS NOT NULL ORDER BY 1 $$;

-- Database connections
CREATE FUNCTION "DatabaseConnections_CreateOrUpdateConnection"("DatabaseConnection_Name" varchar, "DatabaseConnection_Description" text,
    "DatabaseConnection_Configuration" xml, "ExecuteOn_Server_Id" integer, "Application_Id" integer, "Environment_Id" integer,
    "RestrictEnvironment_Indicator" boolean, INOUT "DatabaseConnection_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $8 IS NULL THEN
        INSERT INTO "DatabaseConnections" ("DatabaseConnection_Name", "DatabaseConnection_Description", "DatabaseConnection_Configuration",
            "ExecuteOn_Server_Id", "Application_Id", "Environment_Id", "RestrictEnvironment_Indicator")
        VALUES ($1, $2, $3, $4, $5, $6, COALESCE($7, FALSE))
        RETURNING "DatabaseConnection_Id" INTO "DatabaseConnection_Id";
    ELSE
        UPDATE "DatabaseConnections" C SET "DatabaseConnection_Name" = $1, "DatabaseConnection_Description" = $2, "DatabaseConnection_Configuration" = $3,
               "ExecuteOn_Server_Id" = $4, "Application_Id" = $5, "Environment_Id" = $6, "RestrictEnvironment_Indicator" = COALESCE($7, C."RestrictEnvironment_Indicator")
         WHERE C."DatabaseConnection_Id" = $8;
    END IF;
END $$;

CREATE PROCEDURE "DatabaseConnections_DeleteConnection"("DatabaseConnection_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "DatabaseConnections" C WHERE C."DatabaseConnection_Id" = $1 $$;

CREATE FUNCTION "DatabaseConnections_GetConnection"("DatabaseConnection_Id" integer) RETURNS SETOF "DatabaseConnections_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "DatabaseConnections_Extended" C WHERE C."DatabaseConnection_Id" = $1 $$;

CREATE FUNCTION "DatabaseConnections_GetConnections"("Application_Id" integer, "Environment_Id" integer) RETURNS SETOF "DatabaseConnections_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "DatabaseConnections_Extended" C
     WHERE ($1 IS NULL OR C."Application_Id" IS NULL OR C."Application_Id" = $1) AND ($2 IS NULL OR C."Environment_Id" IS NULL OR C."Environment_Id" = $2)
     ORDER BY C."DatabaseConnection_Name"
$$;

-- Change scripts (a name is unique within its release)
CREATE UNIQUE INDEX "DatabaseChangeScripts_Name" ON "DatabaseChangeScripts" ("Release_Id", "Script_Name");

CREATE FUNCTION "DatabaseChangeScripts_CreateOrUpdateChangeScript"("Application_Id" integer, "Release_Number" varchar, "Script_Name" varchar,
    "Script_Text" text, "Active_Indicator" boolean, "Group_Name" varchar, INOUT "Script_Id" integer, "Deployable_Id" integer DEFAULT NULL)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $7 IS NULL THEN
        INSERT INTO "DatabaseChangeScripts" ("Application_Id", "Release_Id", "Script_Name", "Script_Text", "Active_Indicator", "Group_Name", "ModifiedBy_User_Name", "Deployable_Id")
        SELECT $1, R."Release_Id", $3, $4, COALESCE($5, TRUE), $6, "Session_GetUserName"(), $8 FROM "Releases" R WHERE R."Application_Id" = $1 AND R."Release_Number" = $2
        RETURNING "Script_Id" INTO "Script_Id";
        IF "Script_Id" IS NULL THEN
            RAISE EXCEPTION 'Release % of application % not found.', $2, $1 USING ERRCODE = 'foreign_key_violation';
        END IF;
    ELSE
        UPDATE "DatabaseChangeScripts" S SET "Script_Name" = COALESCE($3, S."Script_Name"), "Script_Text" = COALESCE($4, S."Script_Text"),
               "Active_Indicator" = COALESCE($5, S."Active_Indicator"), "Group_Name" = $6, "Deployable_Id" = $8,
               "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
         WHERE S."Script_Id" = $7;
    END IF;
END $$;

-- A change script restored into a release (of an imported application), keeping its guid and dates.
CREATE FUNCTION "DatabaseChangeScripts_ImportChangeScript"("Script_Name" varchar, "Script_Text" text, "Active_Indicator" boolean,
    "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz, "ModifiedBy_User_Name" varchar, "ModifiedOn_Date" timestamptz,
    "Script_Guid" uuid, "Release_Id" integer, INOUT "Script_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "DatabaseChangeScripts" ("Script_Guid", "Application_Id", "Release_Id", "Script_Name", "Script_Text", "Active_Indicator",
        "ModifiedBy_User_Name", "ModifiedOn_Date")
    SELECT $8, R."Application_Id", $9, $1, $2, COALESCE($3, TRUE), COALESCE($6, $4), COALESCE($7, $5, now())
      FROM "Releases" R WHERE R."Release_Id" = $9
    RETURNING "Script_Id"
$$;

CREATE PROCEDURE "DatabaseChangeScripts_DeleteChangeScript"("Script_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "DatabaseChangeScripts" S WHERE S."Script_Id" = $1 $$;

CREATE FUNCTION "DatabaseChangeScripts_GetChangeScript"("Script_Id" integer) RETURNS SETOF "DatabaseChangeScripts_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "DatabaseChangeScripts_Extended" S WHERE S."Script_Id" = $1 $$;

CREATE FUNCTION "DatabaseChangeScripts_GetChangeScripts"("Application_Id" integer, "Release_Number" varchar, "IncludeInactive_Indicator" boolean,
    "DatabaseChangeScript_Count" integer) RETURNS SETOF "DatabaseChangeScripts_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "DatabaseChangeScripts_Extended" S
     WHERE ($1 IS NULL OR S."Application_Id" = $1) AND ($2 IS NULL OR S."Release_Number" = $2) AND (S."Active_Indicator" OR COALESCE($3, FALSE))
     ORDER BY S."Numeric_Release_Number", S."Script_Id"
     LIMIT $4
$$;

-- An execution that runs the listed scripts against a connection.
CREATE FUNCTION "DatabaseChangeScripts_CreateExecution"("DatabaseConnection_Id" integer, "ScriptIds_Csv" text, INOUT "Execution_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "Executions" ("ExecutionMode_Code", "DatabaseConnection_Id", "Application_Id", "CreatedBy_User_Name")
    SELECT 'D', $1, C."Application_Id", "Session_GetUserName"() FROM "DatabaseConnections" C WHERE C."DatabaseConnection_Id" = $1
    RETURNING "Execution_Id" INTO "Execution_Id";
    INSERT INTO "DatabaseChangeScriptExecutions" ("Execution_Id", "Script_Id", "DatabaseConnection_Id", "ExecutedBy_User_Name")
    SELECT DISTINCT "DatabaseChangeScripts_CreateExecution"."Execution_Id", trim(x)::integer, $1, "Session_GetUserName"()
      FROM unnest(string_to_array($2, ',')) x WHERE trim(x) <> '';
END $$;

CREATE FUNCTION "DatabaseChangeScripts_GetExecution"("Execution_Id" integer) RETURNS SETOF "DatabaseChangeScriptExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "DatabaseChangeScriptExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;
