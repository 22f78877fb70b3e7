-- Unit test results recorded by executions, builds seen on CI servers, and resource monitors
-- with the states they last saw.

CREATE TABLE "BuildTestResults" (
    "Execution_Id" integer NOT NULL REFERENCES "Executions" ON DELETE CASCADE,
    "Test_Sequence" serial,
    "Group_Name" varchar,
    "Test_Name" varchar NOT NULL,
    "TestStatus_Code" char(1) NOT NULL,
    "TestStarted_Date" timestamptz,
    "TestEnded_Date" timestamptz,
    PRIMARY KEY ("Execution_Id", "Test_Sequence")
);

CREATE TABLE "CIServerBuilds" (
    "SecureResource_Id" integer NOT NULL REFERENCES "SecureResources" ON DELETE CASCADE,
    "CIBuild_Id" varchar NOT NULL,
    "CIBuild_Number" varchar,
    "CIBuild_Url" varchar,
    "CIBuild_Date" timestamptz,
    "Scope_Text" varchar,
    "Status_Text" varchar,
    "LastImported_Build_Id" integer REFERENCES "Builds" ON DELETE SET NULL,
    PRIMARY KEY ("SecureResource_Id", "CIBuild_Id")
);

CREATE TABLE "ResourceMonitors" (
    "ResourceMonitor_Id" serial PRIMARY KEY,
    "ResourceMonitor_Configuration" xml,
    "Trigger_Configuration" xml,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "SecureResource_Id" integer REFERENCES "SecureResources" ON DELETE CASCADE,
    "Inactive_Indicator" boolean NOT NULL DEFAULT FALSE,
    "LastRun_Date" timestamptz,
    "LastRunErrorMessage_Text" varchar,
    "LastRunErrorStack_Text" text
);

CREATE TABLE "ResourceMonitorStates" (
    "ResourceMonitor_Id" integer NOT NULL REFERENCES "ResourceMonitors" ON DELETE CASCADE,
    "Scope_Name" varchar NOT NULL,
    "ResourceMonitorState_Configuration" xml,
    PRIMARY KEY ("ResourceMonitor_Id", "Scope_Name")
);

CREATE VIEW "BuildTestResults_Extended" AS
SELECT T.*, (EXTRACT(EPOCH FROM (T."TestEnded_Date" - T."TestStarted_Date")) * 1000)::integer AS "TestDuration_Milliseconds",
       X."Application_Id", X."Application_Name", X."Build_Id", X."Build_Number", X."Release_Number"
  FROM "BuildTestResults" T JOIN "Executions_Extended" X ON X."Execution_Id" = T."Execution_Id";

CREATE VIEW "CIServerBuilds_Extended" AS
SELECT C.*, SR."SecureResource_Name" FROM "CIServerBuilds" C JOIN "SecureResources" SR ON SR."SecureResource_Id" = C."SecureResource_Id";

CREATE VIEW "ResourceMonitors_Extended" AS
SELECT M.*, SR."SecureResource_Name" FROM "ResourceMonitors" M LEFT JOIN "SecureResources" SR ON SR."SecureResource_Id" = M."SecureResource_Id";

-- UnitTestResults_Table: [{"Group_Name", "Test_Name", "TestStatus_Code", "TestStarted_Date", "TestEnded_Date"}]
CREATE PROCEDURE "BuildTestResults_RecordTestResults"("Execution_Id" integer, "UnitTestResults_Table" jsonb)
LANGUAGE sql AS $$
    INSERT INTO "BuildTestResults" ("Execution_Id", "Group_Name", "Test_Name", "TestStatus_Code", "TestStarted_Date", "TestEnded_Date")
    SELECT $1, t->>'Group_Name', t->>'Test_Name', t->>'TestStatus_Code', (t->>'TestStarted_Date')::timestamptz, (t->>'TestEnded_Date')::timestamptz
      FROM jsonb_array_elements(COALESCE($2, '[]'::jsonb)) t
$$;

CREATE FUNCTION "BuildTestResults_GetTestResults"("Execution_Id" integer, "Group_Name" varchar) RETURNS SETOF "BuildTestResults_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildTestResults_Extended" T WHERE T."Execution_Id" = $1 AND ($2 IS NULL OR T."Group_Name" = $2) ORDER BY T."Test_Sequence"
$$;

CREATE FUNCTION "BuildTestResults_GetTestLog"("Execution_Id" integer, "Group_Name" varchar, "Test_Sequence" integer) RETURNS SETOF "BuildTestResults_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildTestResults_Extended" T WHERE T."Execution_Id" = $1 AND ($2 IS NULL OR T."Group_Name" = $2) AND T."Test_Sequence" = $3
$$;

CREATE FUNCTION "BuildTestResults_GetTestHistory"("Test_Name" varchar, "Group_Name" varchar, "Application_Id" integer, "TestStatus_Code" char,
    "Row_Count" integer) RETURNS SETOF "BuildTestResults_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildTestResults_Extended" T
     WHERE T."Test_Name" = $1 AND ($2 IS NULL OR T."Group_Name" = $2) AND ($3 IS NULL OR T."Application_Id" = $3) AND ($4 IS NULL OR T."TestStatus_Code" = $4)
     ORDER BY T."Execution_Id" DESC LIMIT $5
$$;

CREATE FUNCTION "BuildTestResults_GetAllGroups"() RETURNS TABLE ("Group_Name" varchar)
LANGUAGE sql STABLE AS $$ SELECT DISTINCT T."Group_Name" FROM "BuildTestResults" T WHERE T."Group_Name" IS NOT NULL ORDER BY 1 $$;

-- Per execution and group of the application's builds: how many tests ran and how many passed (P).
CREATE FUNCTION "BuildTestResults_GetTestGroupResultsForApplication"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar,
    "Group_Name" varchar, "Row_Count" integer)
RETURNS TABLE ("Execution_Id" integer, "Group_Name" varchar, "Total_Tests" integer, "Passed_Tests" integer)
LANGUAGE sql STABLE AS $$
    SELECT T."Execution_Id", T."Group_Name", count(*)::integer, count(*) FILTER (WHERE T."TestStatus_Code" = 'P')::integer
      FROM "BuildTestResults_Extended" T
     WHERE T."Application_Id" = $1 AND ($2 IS NULL OR T."Release_Number" = $2) AND ($3 IS NULL OR T."Build_Number" = $3) AND ($4 IS NULL OR T."Group_Name" = $4)
     GROUP BY T."Execution_Id", T."Group_Name"
     ORDER BY T."Execution_Id" DESC, T."Group_Name"
     LIMIT $5
$$;

-- Build_Entries: [{"CIBuild_Id", "CIBuild_Number", "CIBuild_Url", "CIBuild_Date", "Scope_Text", "Status_Text", "LastImported_Build_Id"}]
CREATE PROCEDURE "CIServerBuilds_EnsureBuilds"("SecureResource_Id" integer, "Build_Entries" jsonb)
LANGUAGE sql AS $$
    INSERT INTO "CIServerBuilds" ("SecureResource_Id", "CIBuild_Id", "CIBuild_Number", "CIBuild_Url", "CIBuild_Date", "Scope_Text", "Status_Text", "LastImported_Build_Id")
    SELECT $1, b->>'CIBuild_Id', b->>'CIBuild_Number', b->>'CIBuild_Url', (b->>'CIBuild_Date')::timestamptz, b->>'Scope_Text', b->>'Status_Text',
           (b->>'LastImported_Build_Id')::integer
      FROM jsonb_array_elements(COALESCE($2, '[]'::jsonb)) b
    ON CONFLICT ("SecureResource_Id", "CIBuild_Id") DO UPDATE
        SET "CIBuild_Number" = EXCLUDED."CIBuild_Number", "CIBuild_Url" = EXCLUDED."CIBuild_Url", "CIBuild_Date" = EXCLUDED."CIBuild_Date",
            "Scope_Text" = EXCLUDED."Scope_Text", "Status_Text" = EXCLUDED."Status_Text",
            "LastImported_Build_Id" = COALESCE(EXCLUDED."LastImported_Build_Id", "CIServerBuilds"."LastImported_Build_Id")
$$;

CREATE FUNCTION "CIServerBuilds_GetBuild"("SecureResource_Id" integer, "CIBuild_Id" varchar) RETURNS SETOF "CIServerBuilds_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "CIServerBuilds_Extended" C WHERE C."SecureResource_Id" = $1 AND C."CIBuild_Id" = $2 $$;

CREATE FUNCTION "CIServerBuilds_GetBuilds"("SecureResource_Id" integer, "Row_Count" integer) RETURNS SETOF "CIServerBuilds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "CIServerBuilds_Extended" C WHERE C."SecureResource_Id" = $1 ORDER BY C."CIBuild_Date" DESC NULLS LAST, C."CIBuild_Id" DESC LIMIT $2
$$;

CREATE FUNCTION "ResourceMonitors_CreateOrUpdateResourceMonitor"("ResourceMonitor_Configuration" xml, "Trigger_Configuration" xml, "Application_Id" integer,
    "SecureResource_Id" integer, "Inactive_Indicator" boolean, INOUT "ResourceMonitor_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $6 IS NULL THEN
        INSERT INTO "ResourceMonitors" ("ResourceMonitor_Configuration", "Trigger_Configuration", "Application_Id", "SecureResource_Id", "Inactive_Indicator")
        VALUES ($1, $2, $3, $4, COALESCE($5, FALSE))
        RETURNING "ResourceMonitor_Id" INTO "ResourceMonitor_Id";
    ELSE
        UPDATE "ResourceMonitors" M SET "ResourceMonitor_Configuration" = $1, "Trigger_Configuration" = $2, "Application_Id" = $3,
               "SecureResource_Id" = $4, "Inactive_Indicator" = COALESCE($5, M."Inactive_Indicator")
         WHERE M."ResourceMonitor_Id" = $6;
    END IF;
END $$;

CREATE PROCEDURE "ResourceMonitors_DeleteResourceMonitor"("ResourceMonitor_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ResourceMonitors" M WHERE M."ResourceMonitor_Id" = $1 $$;

-- ResourceMonitorStateData_Table: [{"Scope_Name", "ResourceMonitorState_Configuration"}]; it replaces the states.
CREATE PROCEDURE "ResourceMonitors_UpdateStates"("ResourceMonitor_Id" integer, "ResourceMonitorStateData_Table" jsonb, "LastRunErrorMessage_Text" varchar,
    "LastRunErrorStack_Text" text)
LANGUAGE sql AS $$
    UPDATE "ResourceMonitors" M SET "LastRun_Date" = now(), "LastRunErrorMessage_Text" = $3, "LastRunErrorStack_Text" = $4 WHERE M."ResourceMonitor_Id" = $1;
    DELETE FROM "ResourceMonitorStates" S WHERE S."ResourceMonitor_Id" = $1 AND $2 IS NOT NULL;
    INSERT INTO "ResourceMonitorStates" ("ResourceMonitor_Id", "Scope_Name", "ResourceMonitorState_Configuration")
    SELECT $1, s->>'Scope_Name', (s->>'ResourceMonitorState_Configuration')::xml FROM jsonb_array_elements(COALESCE($2, '[]'::jsonb)) s;
$$;
