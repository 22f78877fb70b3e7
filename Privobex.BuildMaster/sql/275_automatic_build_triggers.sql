-- Automatic build triggers: repository monitors (a source repository polled on a cron schedule, or a
-- scheduled job alone), global or of an application or application group, their configuration stored
-- as persisted-object XML, with the last commit each saw per branch; and the queries of webhooks.

CREATE TABLE "RepositoryMonitors" (
    "RepositoryMonitor_Id" serial PRIMARY KEY,
    "RepositoryMonitor_Name" varchar NOT NULL UNIQUE,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE CASCADE,
    "RepositoryMonitor_Configuration" text NOT NULL,
    "CronExpression_Text" varchar NOT NULL,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "ExecuteOn_Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    "Plan_Name" varchar,
    "BranchFilter_Text" varchar,
    "LastRun_Date" timestamp
);

CREATE TABLE "RepositoryMonitorStates" (
    "RepositoryMonitor_Id" integer NOT NULL REFERENCES "RepositoryMonitors" ON DELETE CASCADE,
    "Branch_Name" varchar NOT NULL,
    "RepositoryState_Configuration" text,
    PRIMARY KEY ("RepositoryMonitor_Id", "Branch_Name")
);

CREATE VIEW "RepositoryMonitors_Extended" AS
SELECT M.*, A."Application_Name", G."ApplicationGroup_Name"
  FROM "RepositoryMonitors" M
       LEFT JOIN "Applications" A ON A."Application_Id" = M."Application_Id"
       LEFT JOIN "ApplicationGroups" G ON G."ApplicationGroup_Id" = M."ApplicationGroup_Id";

CREATE FUNCTION "RepositoryMonitors_GetRepositoryMonitors"("IncludeInactive_Indicator" boolean) RETURNS SETOF "RepositoryMonitors_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "RepositoryMonitors_Extended" M WHERE M."Active_Indicator" OR COALESCE($1, FALSE) ORDER BY M."RepositoryMonitor_Name"
$$;

CREATE FUNCTION "RepositoryMonitors_GetRepositoryMonitorStates"() RETURNS SETOF "RepositoryMonitorStates"
LANGUAGE sql STABLE AS $$ SELECT * FROM "RepositoryMonitorStates" S ORDER BY S."RepositoryMonitor_Id", S."Branch_Name" $$;

-- Creates the monitor when no id is given, else rewrites the one with the id; returns its id.
CREATE FUNCTION "RepositoryMonitors_CreateOrUpdateRepositoryMonitor"("RepositoryMonitor_Name" varchar, "Application_Id" integer, "ApplicationGroup_Id" integer,
    "RepositoryMonitor_Configuration" text, "CronExpression_Text" varchar, "Active_Indicator" boolean, "ExecuteOn_Server_Id" integer, "Plan_Name" varchar,
    "BranchFilter_Text" varchar, INOUT "RepositoryMonitor_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $10 IS NULL THEN
        INSERT INTO "RepositoryMonitors" ("RepositoryMonitor_Name", "Application_Id", "ApplicationGroup_Id", "RepositoryMonitor_Configuration", "CronExpression_Text",
            "Active_Indicator", "ExecuteOn_Server_Id", "Plan_Name", "BranchFilter_Text")
        VALUES ($1, $2, $3, $4, $5, COALESCE($6, TRUE), $7, $8, $9) RETURNING "RepositoryMonitor_Id" INTO "RepositoryMonitor_Id";
    ELSE
        UPDATE "RepositoryMonitors" M SET "RepositoryMonitor_Name" = $1, "Application_Id" = $2, "ApplicationGroup_Id" = $3, "RepositoryMonitor_Configuration" = $4,
               "CronExpression_Text" = $5, "Active_Indicator" = COALESCE($6, TRUE), "ExecuteOn_Server_Id" = $7, "Plan_Name" = $8, "BranchFilter_Text" = $9
         WHERE M."RepositoryMonitor_Id" = $10;
    END IF;
END $$;

CREATE PROCEDURE "RepositoryMonitors_DeleteRepositoryMonitor"("RepositoryMonitor_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "RepositoryMonitors" M WHERE M."RepositoryMonitor_Id" = $1 $$;

CREATE VIEW "Webhooks_Extended" AS
SELECT W.*, A."Application_Name" FROM "Webhooks" W LEFT JOIN "Applications" A ON A."Application_Id" = W."Application_Id";

CREATE FUNCTION "Webhooks_GetWebhooks"("IncludeInactive_Indicator" boolean) RETURNS SETOF "Webhooks_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Webhooks_Extended" W WHERE W."Active_Indicator" OR COALESCE($1, FALSE) ORDER BY W."Webhook_Name"
$$;

CREATE FUNCTION "Webhooks_GetWebhook"("Webhook_Id" integer) RETURNS SETOF "Webhooks_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Webhooks_Extended" W WHERE W."Webhook_Id" = $1 $$;

CREATE PROCEDURE "Webhooks_DeleteWebhook"("Webhook_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Webhooks" W WHERE W."Webhook_Id" = $1 $$;

-- The trigger ran now (UTC, as the list shows LastRun_Date).
CREATE PROCEDURE "RepositoryMonitors_RecordRun"("RepositoryMonitor_Id" integer)
LANGUAGE sql AS $$ UPDATE "RepositoryMonitors" M SET "LastRun_Date" = now() AT TIME ZONE 'UTC' WHERE M."RepositoryMonitor_Id" = $1 $$;
