-- The older calls of database change scripts: the database providers (250_providers.sql) an application uses in
-- an environment, added and listed, and the history of the scripts' executions.

CREATE TABLE "DatabaseChangeScriptProviders" (
    "Provider_Id" integer NOT NULL REFERENCES "Providers" ON DELETE CASCADE,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    UNIQUE ("Provider_Id", "Application_Id", "Environment_Id")
);

CREATE PROCEDURE "DatabaseChangeScripts_AddDatabaseProvider"("Provider_Id" integer, "Application_Id" integer, "Environment_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "DatabaseChangeScriptProviders" ("Provider_Id", "Application_Id", "Environment_Id") VALUES ($1, $2, $3)
    ON CONFLICT DO NOTHING
$$;

CREATE VIEW "DatabaseChangeScriptProviders_Extended" AS
SELECT DP.*, P."Provider_Name", P."Provider_Description", A."Application_Name", E."Environment_Name"
  FROM "DatabaseChangeScriptProviders" DP
  JOIN "Providers" P ON P."Provider_Id" = DP."Provider_Id"
  JOIN "Applications" A ON A."Application_Id" = DP."Application_Id"
  LEFT JOIN "Environments" E ON E."Environment_Id" = DP."Environment_Id";

-- The database providers of an application (in an environment, when given), by name.
CREATE FUNCTION "DatabaseChangeScripts_GetDatabaseProviders"("Application_Id" integer, "Environment_Id" integer)
RETURNS SETOF "DatabaseChangeScriptProviders_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "DatabaseChangeScriptProviders_Extended" DP
     WHERE DP."Application_Id" = $1 AND ($2 IS NULL OR DP."Environment_Id" = $2)
     ORDER BY DP."Provider_Name"
$$;

-- The executions of a script, or of an application's scripts (of a release, of active scripts only unless asked),
-- of an execution status and environment when given; the latest first, at most Execution_Count.
CREATE FUNCTION "DatabaseChangeScripts_GetDatabaseChangeScriptExecutions"("Script_Id" integer, "Application_Id" integer,
    "IncludeInactive_Indicator" boolean, "Release_Number" varchar, "ExecutionStatus_Code" char, "Execution_Count" integer,
    "Environment_Id" integer) RETURNS SETOF "DatabaseChangeScriptExecutions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT SX.* FROM "DatabaseChangeScriptExecutions_Extended" SX
      JOIN "DatabaseChangeScripts" S ON S."Script_Id" = SX."Script_Id"
      JOIN "Executions" X ON X."Execution_Id" = SX."Execution_Id"
     WHERE ($1 IS NULL OR SX."Script_Id" = $1) AND ($2 IS NULL OR SX."Application_Id" = $2)
       AND (S."Active_Indicator" OR COALESCE($3, FALSE)) AND ($4 IS NULL OR SX."Release_Number" = $4)
       AND ($5 IS NULL OR X."ExecutionStatus_Code" = $5) AND ($7 IS NULL OR SX."Environment_Id" = $7)
     ORDER BY SX."ExecutedOn_Date" DESC NULLS LAST, SX."Execution_Id" DESC
     LIMIT $6
$$;
