-- Servers, environments, server roles, and variables at every scope (system, application group,
-- application, environment, server role, server; release, build and execution variables).

CREATE TABLE "Servers" (
    "Server_Id" serial PRIMARY KEY,
    "Server_Name" varchar NOT NULL UNIQUE,
    "ServerType_Code" char(1) NOT NULL DEFAULT 'S',
    "Agent_Configuration" text,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "Restricted_Indicator" boolean NOT NULL DEFAULT FALSE,
    "LogServerErrors_Indicator" boolean NOT NULL DEFAULT TRUE,
    "ServerStatus_Code" varchar,
    "Agent_Version" varchar,
    "ServerInformation_Configuration" xml,
    "LastStatusUpdate_Date" timestamptz
);

CREATE TABLE "EnvironmentServers" (
    "Environment_Id" integer NOT NULL REFERENCES "Environments" ON DELETE CASCADE,
    "Server_Id" integer NOT NULL REFERENCES "Servers" ON DELETE CASCADE,
    PRIMARY KEY ("Environment_Id", "Server_Id")
);

CREATE TABLE "ServerRoles" (
    "ServerRole_Id" serial PRIMARY KEY,
    "ServerRole_Name" varchar NOT NULL UNIQUE
);

CREATE TABLE "ServerRoleServers" (
    "ServerRole_Id" integer NOT NULL REFERENCES "ServerRoles" ON DELETE CASCADE,
    "Server_Id" integer NOT NULL REFERENCES "Servers" ON DELETE CASCADE,
    PRIMARY KEY ("ServerRole_Id", "Server_Id")
);

CREATE TABLE "Variables" (
    "Variable_Id" serial PRIMARY KEY,
    "Variable_Name" varchar NOT NULL,
    "ValueType_Code" char(1) NOT NULL DEFAULT 'S',
    "Variable_Value" bytea,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "ServerRole_Id" integer REFERENCES "ServerRoles" ON DELETE CASCADE,
    "Server_Id" integer REFERENCES "Servers" ON DELETE CASCADE,
    "ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE CASCADE,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Deployable_Id" integer,
    "Sensitive_Indicator" boolean NOT NULL DEFAULT FALSE,
    "EvaluateVariables_Indicator" boolean NOT NULL DEFAULT FALSE
);
CREATE UNIQUE INDEX "Variables_Scope" ON "Variables" ("Variable_Name", COALESCE("Environment_Id", 0), COALESCE("ServerRole_Id", 0),
    COALESCE("Server_Id", 0), COALESCE("ApplicationGroup_Id", 0), COALESCE("Application_Id", 0));

CREATE TABLE "ReleaseVariables" (
    "Release_Id" integer NOT NULL REFERENCES "Releases" ON DELETE CASCADE,
    "Variable_Name" varchar NOT NULL,
    "ValueType_Code" char(1) NOT NULL DEFAULT 'S',
    "Variable_Value" bytea,
    "Sensitive_Indicator" boolean NOT NULL DEFAULT FALSE,
    "EvaluateVariables_Indicator" boolean NOT NULL DEFAULT FALSE,
    PRIMARY KEY ("Release_Id", "Variable_Name")
);

CREATE VIEW "Environments_Extended" AS
SELECT E.*, P."Environment_Name" AS "Parent_Environment_Name",
       (SELECT count(*)::integer FROM "EnvironmentServers" ES WHERE ES."Environment_Id" = E."Environment_Id") AS "Servers_Count"
  FROM "Environments" E LEFT JOIN "Environments" P ON P."Environment_Id" = E."Parent_Environment_Id";

CREATE VIEW "EnvironmentServers_Extended" AS
SELECT ES."Environment_Id", E."Environment_Name", S."Server_Id", S."Server_Name", S."ServerType_Code", S."Active_Indicator" AS "Server_Active_Indicator"
  FROM "EnvironmentServers" ES
       JOIN "Environments" E ON E."Environment_Id" = ES."Environment_Id"
       JOIN "Servers" S ON S."Server_Id" = ES."Server_Id";

CREATE VIEW "ServerRoles_Extended" AS
SELECT SR.*,
       (SELECT count(*)::integer FROM "ServerRoleServers" SRS WHERE SRS."ServerRole_Id" = SR."ServerRole_Id") AS "Servers_Count",
       (SELECT count(DISTINCT ES."Environment_Id")::integer FROM "ServerRoleServers" SRS
               JOIN "EnvironmentServers" ES ON ES."Server_Id" = SRS."Server_Id" WHERE SRS."ServerRole_Id" = SR."ServerRole_Id") AS "Environments_Count"
  FROM "ServerRoles" SR;

-- The environments a server role's servers are in (one row per pair).
CREATE VIEW "ServerRolesEnvironments_Merged" AS
SELECT DISTINCT SRS."ServerRole_Id", SR."ServerRole_Name", ES."Environment_Id", E."Environment_Name"
  FROM "ServerRoleServers" SRS
       JOIN "ServerRoles" SR ON SR."ServerRole_Id" = SRS."ServerRole_Id"
       JOIN "EnvironmentServers" ES ON ES."Server_Id" = SRS."Server_Id"
       JOIN "Environments" E ON E."Environment_Id" = ES."Environment_Id";

-- An environment and its ancestors, nearest first.
CREATE FUNCTION "Environments_GetAncestorEnvironments"("Environment_Id" integer) RETURNS TABLE ("Environment_Id" integer, "Depth" integer)
LANGUAGE sql STABLE AS $$
    WITH RECURSIVE a("Environment_Id", "Parent_Environment_Id", "Depth") AS (
        SELECT E."Environment_Id", E."Parent_Environment_Id", 0 FROM "Environments" E WHERE E."Environment_Id" = $1
        UNION ALL
        SELECT E."Environment_Id", E."Parent_Environment_Id", a."Depth" + 1 FROM "Environments" E JOIN a ON E."Environment_Id" = a."Parent_Environment_Id"
         WHERE a."Depth" < 100)
    SELECT a."Environment_Id", a."Depth" FROM a ORDER BY a."Depth"
$$;

-- Servers
CREATE FUNCTION "Servers_CreateOrUpdateServer"("Server_Name" varchar, "Agent_Configuration" text, "Active_Indicator" boolean, "Restricted_Indicator" boolean,
    "EnvironmentIds_Csv" text, "ServerRoleIds_Csv" text, "LogServerErrors_Indicator" boolean, INOUT "Server_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $8 IS NULL THEN
        INSERT INTO "Servers" ("Server_Name", "Agent_Configuration", "Active_Indicator", "Restricted_Indicator", "LogServerErrors_Indicator", "ServerStatus_Code")
        VALUES ($1, $2, COALESCE($3, TRUE), COALESCE($4, FALSE), COALESCE($7, TRUE), 'UNKWN')
        RETURNING "Server_Id" INTO "Server_Id";
    ELSE
        UPDATE "Servers" S SET "Server_Name" = COALESCE($1, S."Server_Name"), "Agent_Configuration" = COALESCE($2, S."Agent_Configuration"),
               "Active_Indicator" = COALESCE($3, S."Active_Indicator"), "Restricted_Indicator" = COALESCE($4, S."Restricted_Indicator"),
               "LogServerErrors_Indicator" = COALESCE($7, S."LogServerErrors_Indicator")
         WHERE S."Server_Id" = $8;
    END IF;

    IF $5 IS NOT NULL THEN
        DELETE FROM "EnvironmentServers" ES WHERE ES."Server_Id" = "Servers_CreateOrUpdateServer"."Server_Id";
        INSERT INTO "EnvironmentServers" ("Environment_Id", "Server_Id")
            SELECT DISTINCT trim(x)::integer, "Server_Id" FROM unnest(string_to_array($5, ',')) x WHERE trim(x) <> '';
    END IF;
    IF $6 IS NOT NULL THEN
        DELETE FROM "ServerRoleServers" SRS WHERE SRS."Server_Id" = "Servers_CreateOrUpdateServer"."Server_Id";
        INSERT INTO "ServerRoleServers" ("ServerRole_Id", "Server_Id")
            SELECT DISTINCT trim(x)::integer, "Server_Id" FROM unnest(string_to_array($6, ',')) x WHERE trim(x) <> '';
    END IF;
END $$;

CREATE PROCEDURE "Servers_DeleteServer"("Server_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Servers" S WHERE S."Server_Id" = $1 $$;

CREATE FUNCTION "Servers_GetServerByName"("Server_Name" varchar) RETURNS SETOF "Servers"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Servers" S WHERE S."Server_Name" = $1 $$;

CREATE FUNCTION "Servers_GetServers"("IncludeInactive_Indicator" boolean) RETURNS SETOF "Servers"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Servers" S WHERE S."Active_Indicator" OR COALESCE($1, FALSE) ORDER BY S."Server_Name" $$;

CREATE FUNCTION "Servers_GetServersByRoleName"("ServerRole_Name" varchar) RETURNS SETOF "Servers"
LANGUAGE sql STABLE AS $$
    SELECT S.* FROM "Servers" S JOIN "ServerRoleServers" SRS ON SRS."Server_Id" = S."Server_Id"
           JOIN "ServerRoles" SR ON SR."ServerRole_Id" = SRS."ServerRole_Id"
     WHERE SR."ServerRole_Name" = $1 ORDER BY S."Server_Name"
$$;

CREATE FUNCTION "Servers_GetServerLogs"("Server_Id" integer, "LogMessage_Count" integer) RETURNS SETOF "LogMessages_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "LogMessages_Extended" L WHERE L."Server_Id" = $1 ORDER BY L."LogMessage_Id" DESC LIMIT $2 $$;

CREATE PROCEDURE "Servers_UpdateServerStatus"("Server_Id" integer, "ServerStatus_Code" char, "Agent_Version" varchar, "ServerInformation_Configuration" xml)
LANGUAGE sql AS $$
    UPDATE "Servers" S SET "ServerStatus_Code" = $2, "Agent_Version" = COALESCE($3, S."Agent_Version"),
           "ServerInformation_Configuration" = COALESCE($4, S."ServerInformation_Configuration"), "LastStatusUpdate_Date" = now()
     WHERE S."Server_Id" = $1
$$;

-- Server roles
CREATE FUNCTION "ServerRoles_CreateOrUpdateServerRole"("ServerRole_Name" varchar, "ServerIds_Csv" text, INOUT "ServerRole_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $3 IS NULL THEN
        INSERT INTO "ServerRoles" ("ServerRole_Name") VALUES ($1) RETURNING "ServerRole_Id" INTO "ServerRole_Id";
    ELSE
        UPDATE "ServerRoles" SR SET "ServerRole_Name" = COALESCE($1, SR."ServerRole_Name") WHERE SR."ServerRole_Id" = $3;
    END IF;
    IF $2 IS NOT NULL THEN
        DELETE FROM "ServerRoleServers" SRS WHERE SRS."ServerRole_Id" = "ServerRoles_CreateOrUpdateServerRole"."ServerRole_Id";
        INSERT INTO "ServerRoleServers" ("ServerRole_Id", "Server_Id")
            SELECT DISTINCT "ServerRole_Id", trim(x)::integer FROM unnest(string_to_array($2, ',')) x WHERE trim(x) <> '';
    END IF;
END $$;

CREATE PROCEDURE "ServerRoles_DeleteServerRole"("ServerRole_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ServerRoles" SR WHERE SR."ServerRole_Id" = $1 $$;

CREATE FUNCTION "ServerRoles_GetServerRole"("ServerRole_Id" integer) RETURNS SETOF "ServerRoles_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ServerRoles_Extended" SR WHERE SR."ServerRole_Id" = $1 $$;

CREATE FUNCTION "ServerRoles_GetServerRoles"() RETURNS SETOF "ServerRoles_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ServerRoles_Extended" ORDER BY "ServerRole_Name" $$;

CREATE FUNCTION "ServerRoles_GetServerRoleServers"("ServerRole_Id" integer) RETURNS SETOF "ServerRoleServers"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ServerRoleServers" SRS WHERE $1 IS NULL OR SRS."ServerRole_Id" = $1 $$;

CREATE FUNCTION "ServerRoles_GetServerRolesEnvironments"("Environment_Id" integer, "ServerRole_Id" integer) RETURNS SETOF "ServerRolesEnvironments_Merged"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ServerRolesEnvironments_Merged" M WHERE ($1 IS NULL OR M."Environment_Id" = $1) AND ($2 IS NULL OR M."ServerRole_Id" = $2)
$$;

CREATE FUNCTION "ServerRoles_SearchServerRoles"("Environment_Id" integer) RETURNS SETOF "ServerRoles_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ServerRoles_Extended" SR
     WHERE $1 IS NULL OR SR."ServerRole_Id" IN (SELECT M."ServerRole_Id" FROM "ServerRolesEnvironments_Merged" M WHERE M."Environment_Id" = $1)
     ORDER BY SR."ServerRole_Name"
$$;

-- Environments
CREATE FUNCTION "Environments_CreateOrUpdateEnvironment"("Environment_Name" varchar, "ServerIds_Csv" text, "Parent_Environment_Id" integer,
    "Display_Sequence" integer, INOUT "Environment_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $5 IS NULL THEN
        INSERT INTO "Environments" ("Environment_Name", "Parent_Environment_Id", "Display_Sequence")
        VALUES ($1, $3, COALESCE($4, (SELECT COALESCE(max(E."Display_Sequence"), 0) + 1 FROM "Environments" E)))
        RETURNING "Environment_Id" INTO "Environment_Id";
    ELSE
        UPDATE "Environments" E SET "Environment_Name" = COALESCE($1, E."Environment_Name"), "Parent_Environment_Id" = $3,
               "Display_Sequence" = COALESCE($4, E."Display_Sequence")
         WHERE E."Environment_Id" = $5;
    END IF;
    IF $2 IS NOT NULL THEN
        DELETE FROM "EnvironmentServers" ES WHERE ES."Environment_Id" = "Environments_CreateOrUpdateEnvironment"."Environment_Id";
        INSERT INTO "EnvironmentServers" ("Environment_Id", "Server_Id")
            SELECT DISTINCT "Environment_Id", trim(x)::integer FROM unnest(string_to_array($2, ',')) x WHERE trim(x) <> '';
    END IF;
END $$;

CREATE PROCEDURE "Environments_DeleteEnvironment"("Environment_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Environments" E WHERE E."Environment_Id" = $1 $$;

CREATE FUNCTION "Environments_GetEnvironments"() RETURNS SETOF "Environments_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Environments_Extended" ORDER BY "Display_Sequence", "Environment_Name" $$;

-- Variables
CREATE FUNCTION "Variables_CreateOrUpdateVariable"("Variable_Name" varchar, "ValueType_Code" char, "Variable_Value" bytea, "Environment_Id" integer,
    "ServerRole_Id" integer, "Server_Id" integer, "ApplicationGroup_Id" integer, "Application_Id" integer, "Sensitive_Indicator" boolean,
    "EvaluateVariables_Indicator" boolean, INOUT "Variable_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $11 IS NULL THEN
        INSERT INTO "Variables" ("Variable_Name", "ValueType_Code", "Variable_Value", "Environment_Id", "ServerRole_Id", "Server_Id",
            "ApplicationGroup_Id", "Application_Id", "Sensitive_Indicator", "EvaluateVariables_Indicator")
        VALUES ($1, COALESCE($2, 'S'), $3, $4, $5, $6, $7, $8, COALESCE($9, FALSE), COALESCE($10, FALSE))
        ON CONFLICT ("Variable_Name", COALESCE("Environment_Id", 0), COALESCE("ServerRole_Id", 0), COALESCE("Server_Id", 0),
                     COALESCE("ApplicationGroup_Id", 0), COALESCE("Application_Id", 0))
            DO UPDATE SET "ValueType_Code" = EXCLUDED."ValueType_Code", "Variable_Value" = EXCLUDED."Variable_Value",
                          "Sensitive_Indicator" = EXCLUDED."Sensitive_Indicator", "EvaluateVariables_Indicator" = EXCLUDED."EvaluateVariables_Indicator"
        RETURNING "Variable_Id" INTO "Variable_Id";
    ELSE
        UPDATE "Variables" V SET "Variable_Name" = $1, "ValueType_Code" = COALESCE($2, V."ValueType_Code"), "Variable_Value" = $3,
               "Environment_Id" = $4, "ServerRole_Id" = $5, "Server_Id" = $6, "ApplicationGroup_Id" = $7, "Application_Id" = $8,
               "Sensitive_Indicator" = COALESCE($9, V."Sensitive_Indicator"), "EvaluateVariables_Indicator" = COALESCE($10, V."EvaluateVariables_Indicator")
         WHERE V."Variable_Id" = $11;
    END IF;
END $$;

CREATE PROCEDURE "Variables_DeleteVariable"("Variable_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Variables" V WHERE V."Variable_Id" = $1 $$;

CREATE FUNCTION "Variables_GetVariable"("Variable_Id" integer) RETURNS SETOF "Variables"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Variables" V WHERE V."Variable_Id" = $1 $$;

CREATE FUNCTION "Variables_GetVariables"() RETURNS SETOF "Variables"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Variables" ORDER BY "Variable_Name", "Variable_Id" $$;

-- The variables defined at exactly this scope (all null: system variables).
CREATE FUNCTION "Variables_GetVariablesForScope"("Environment_Id" integer, "ServerRole_Id" integer, "Server_Id" integer, "ApplicationGroup_Id" integer,
    "Application_Id" integer) RETURNS SETOF "Variables"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Variables" V
     WHERE V."Environment_Id" IS NOT DISTINCT FROM $1 AND V."ServerRole_Id" IS NOT DISTINCT FROM $2 AND V."Server_Id" IS NOT DISTINCT FROM $3
       AND V."ApplicationGroup_Id" IS NOT DISTINCT FROM $4 AND V."Application_Id" IS NOT DISTINCT FROM $5
     ORDER BY V."Variable_Name"
$$;

-- The variables visible from a scope: each scope dimension matches or is unset in the variable.
-- ExpandRolesAndEnvironments_Indicator also takes the server's roles and environments (and
-- ancestor environments) as the scope; IncludeSystemVariables_Indicator keeps unscoped ones.
CREATE FUNCTION "Variables_GetVariablesAccessibleFromScope"("Environment_Id" integer, "ServerRole_Id" integer, "Server_Id" integer,
    "ApplicationGroup_Id" integer, "Application_Id" integer, "Variable_Name" varchar, "ExpandRolesAndEnvironments_Indicator" boolean,
    "IncludeSystemVariables_Indicator" boolean) RETURNS SETOF "Variables"
LANGUAGE sql STABLE AS $$
    WITH envs AS (
        SELECT A."Environment_Id" FROM "Environments_GetAncestorEnvironments"($1) A
        UNION
        SELECT A."Environment_Id" FROM "EnvironmentServers" ES CROSS JOIN LATERAL "Environments_GetAncestorEnvironments"(ES."Environment_Id") A
         WHERE COALESCE($7, FALSE) AND ES."Server_Id" = $3
    ), roles AS (
        SELECT $2 AS "ServerRole_Id" WHERE $2 IS NOT NULL
        UNION
        SELECT SRS."ServerRole_Id" FROM "ServerRoleServers" SRS WHERE COALESCE($7, FALSE) AND SRS."Server_Id" = $3
    ), groups AS (
        SELECT COALESCE($4, (SELECT A."ApplicationGroup_Id" FROM "Applications" A WHERE A."Application_Id" = $5)) AS "ApplicationGroup_Id"
    )
    SELECT V.* FROM "Variables" V
     WHERE ($6 IS NULL OR V."Variable_Name" = $6)
       AND (V."Environment_Id" IS NULL OR V."Environment_Id" IN (SELECT "Environment_Id" FROM envs))
       AND (V."ServerRole_Id" IS NULL OR V."ServerRole_Id" IN (SELECT "ServerRole_Id" FROM roles))
       AND (V."Server_Id" IS NULL OR V."Server_Id" = $3)
       AND (V."ApplicationGroup_Id" IS NULL OR V."ApplicationGroup_Id" = (SELECT "ApplicationGroup_Id" FROM groups))
       AND (V."Application_Id" IS NULL OR V."Application_Id" = $5)
       AND (COALESCE($8, TRUE) OR COALESCE(V."Environment_Id", V."ServerRole_Id", V."Server_Id", V."ApplicationGroup_Id", V."Application_Id") IS NOT NULL)
     ORDER BY V."Variable_Name", V."Variable_Id"
$$;

CREATE PROCEDURE "Variables_CreateOrUpdateBuildVariable"("Build_Id" integer, "Variable_Name" varchar, "ValueType_Code" char, "Variable_Value" bytea,
    "Sensitive_Indicator" boolean, "EvaluateVariables_Indicator" boolean)
LANGUAGE sql AS $$
    INSERT INTO "BuildVariables" ("Build_Id", "Variable_Name", "ValueType_Code", "Variable_Value", "Sensitive_Indicator", "EvaluateVariables_Indicator")
    VALUES ($1, $2, COALESCE($3, 'S'), $4, COALESCE($5, FALSE), COALESCE($6, FALSE))
    ON CONFLICT ("Build_Id", "Variable_Name") DO UPDATE SET "ValueType_Code" = EXCLUDED."ValueType_Code", "Variable_Value" = EXCLUDED."Variable_Value",
        "Sensitive_Indicator" = EXCLUDED."Sensitive_Indicator", "EvaluateVariables_Indicator" = EXCLUDED."EvaluateVariables_Indicator"
$$;

CREATE PROCEDURE "Variables_DeleteBuildVariable"("Build_Id" integer, "Variable_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "BuildVariables" V WHERE V."Build_Id" = $1 AND V."Variable_Name" = $2 $$;

CREATE FUNCTION "Variables_GetBuildVariables"("Build_Id" integer) RETURNS SETOF "BuildVariables"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildVariables" V WHERE V."Build_Id" = $1 ORDER BY V."Variable_Name" $$;

CREATE PROCEDURE "Variables_CreateOrUpdateReleaseVariable"("Release_Id" integer, "Variable_Name" varchar, "ValueType_Code" char, "Variable_Value" bytea,
    "Sensitive_Indicator" boolean, "EvaluateVariables_Indicator" boolean)
LANGUAGE sql AS $$
    INSERT INTO "ReleaseVariables" ("Release_Id", "Variable_Name", "ValueType_Code", "Variable_Value", "Sensitive_Indicator", "EvaluateVariables_Indicator")
    VALUES ($1, $2, COALESCE($3, 'S'), $4, COALESCE($5, FALSE), COALESCE($6, FALSE))
    ON CONFLICT ("Release_Id", "Variable_Name") DO UPDATE SET "ValueType_Code" = EXCLUDED."ValueType_Code", "Variable_Value" = EXCLUDED."Variable_Value",
        "Sensitive_Indicator" = EXCLUDED."Sensitive_Indicator", "EvaluateVariables_Indicator" = EXCLUDED."EvaluateVariables_Indicator"
$$;

CREATE PROCEDURE "Variables_DeleteReleaseVariable"("Release_Id" integer, "Variable_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "ReleaseVariables" V WHERE V."Release_Id" = $1 AND V."Variable_Name" = $2 $$;

CREATE FUNCTION "Variables_GetReleaseVariables"("Release_Id" integer) RETURNS SETOF "ReleaseVariables"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ReleaseVariables" V WHERE V."Release_Id" = $1 ORDER BY V."Variable_Name" $$;

CREATE PROCEDURE "Variables_CreateDeploymentVariable"("Execution_Id" integer, "Variable_Name" varchar, "ValueType_Code" char, "Variable_Value" bytea,
    "Sensitive_Indicator" boolean, "EvaluateVariables_Indicator" boolean)
LANGUAGE sql AS $$
    INSERT INTO "ExecutionVariables" ("Execution_Id", "Variable_Name", "ValueType_Code", "Variable_Value", "Sensitive_Indicator", "EvaluateVariables_Indicator")
    VALUES ($1, $2, COALESCE($3, 'S'), $4, COALESCE($5, FALSE), COALESCE($6, FALSE))
    ON CONFLICT ("Execution_Id", "Variable_Name") DO UPDATE SET "ValueType_Code" = EXCLUDED."ValueType_Code", "Variable_Value" = EXCLUDED."Variable_Value",
        "Sensitive_Indicator" = EXCLUDED."Sensitive_Indicator", "EvaluateVariables_Indicator" = EXCLUDED."EvaluateVariables_Indicator"
$$;

CREATE FUNCTION "Variables_GetDeploymentVariables"("Execution_Id" integer) RETURNS SETOF "ExecutionVariables"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ExecutionVariables" V WHERE V."Execution_Id" = $1 ORDER BY V."Variable_Name" $$;
