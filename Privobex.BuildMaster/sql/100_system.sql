-- System-wide pieces: the alerts under every page, admin corrections, API keys and their access
-- log, agent connections, exclusive locks between executions, temporary files.

CREATE TABLE "ApiKeys" (
    "ApiKey_Id" serial PRIMARY KEY,
    "ApiKey_Text" varchar NOT NULL UNIQUE,
    "ApiKey_Description" text,
    "ApiKey_Configuration" xml
);

CREATE TABLE "ApiKeyAccessLogs" (
    "ApiKeyAccessLog_Id" serial PRIMARY KEY,
    "ApiKey_Text" varchar,
    "Request_Date" timestamptz NOT NULL DEFAULT now(),
    "Request_Url" text,
    "Request_Method" varchar,
    "Request_Ip_Address" varchar,
    "Response_StatusCode" integer,
    "Request_Body" bytea,
    "Response_Body" bytea
);

CREATE TABLE "AgentConnections" (
    "AgentConnection_Id" serial PRIMARY KEY,
    "FromAddress_Text" varchar,
    "Connected_Date" timestamptz NOT NULL DEFAULT now(),
    "Disconnected_Date" timestamptz,
    "ConnectionStatus_Code" char(1) NOT NULL DEFAULT 'A',
    "Details_Text" text
);

CREATE TABLE "ExclusiveLocks" (
    "Token_Name" varchar NOT NULL,
    "Lock_Sequence" serial,
    "Execution_Id" integer REFERENCES "Executions" ON DELETE CASCADE,
    "Acquired_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Requested_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Token_Name", "Lock_Sequence")
);

CREATE TABLE "TemporaryFiles" (
    "File_Name" varchar PRIMARY KEY,
    "Content_Bytes" bytea,
    "Modified_Date" timestamptz NOT NULL DEFAULT now()
);

-- <Alerts ErrorsInLog="" ServersInErrorStatus="" TotalServers=""><ManualAction .../><Execution .../></Alerts>:
-- errors logged for notification, servers in error, open manual actions, executions in progress.
CREATE FUNCTION "BuildMaster_GetAlerts"(INOUT "Alerts_Xml" xml)
LANGUAGE sql STABLE AS $$
    SELECT xmlelement(name "Alerts",
        xmlattributes(
            (EXISTS (SELECT 1 FROM "LogMessages" L WHERE L."ShowNotification_Indicator")) AS "ErrorsInLog",
            (SELECT count(*) FROM "Servers" S WHERE S."Active_Indicator" AND S."ServerStatus_Code" = 'ERROR') AS "ServersInErrorStatus",
            (SELECT count(*) FROM "Servers" S WHERE S."Active_Indicator") AS "TotalServers"),
        (SELECT xmlagg(xmlelement(name "ManualAction", xmlattributes(M."Execution_Id" AS "ExecutionId", M."AssignedTo_Principal_Name" AS "AssignedTo_Principal_Name")))
           FROM "ManualActionsInProgress_Extended" M),
        (SELECT xmlagg(xmlelement(name "Execution", xmlattributes(X."Execution_Id" AS "ExecutionId", X."Application_Id" AS "ApplicationId", X."Environment_Id" AS "EnvironmentId")))
           FROM "Executions_Extended" X WHERE X."ExecutionRunState_Code" = 'X' AND X."Application_Id" IS NOT NULL))
$$;

-- Admin corrections
CREATE PROCEDURE "AdminEdit_UpdateBuildStatus"("Build_Id" integer, "BuildStatus_Name" varchar)
LANGUAGE sql AS $$ UPDATE "Builds" B SET "BuildStatus_Name" = $2 WHERE B."Build_Id" = $1 $$;

CREATE PROCEDURE "AdminEdit_UpdateExecutionStatus"("Execution_Id" integer, "ExecutionStatus_Code" char)
LANGUAGE sql AS $$ UPDATE "Executions" X SET "ExecutionStatus_Code" = $2 WHERE X."Execution_Id" = $1 $$;

CREATE PROCEDURE "AdminEdit_UpdateReleaseStatus"("Application_Id" integer, "Release_Number" varchar, "ReleaseStatus_Name" varchar)
LANGUAGE sql AS $$ UPDATE "Releases" R SET "ReleaseStatus_Name" = $3 WHERE R."Application_Id" = $1 AND R."Release_Number" = $2 $$;

-- API keys
CREATE FUNCTION "ApiKeys_CreateOrUpdateApiKey"("ApiKey_Text" varchar, "ApiKey_Description" text, "ApiKey_Configuration" xml, INOUT "ApiKey_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $4 IS NULL THEN
        INSERT INTO "ApiKeys" ("ApiKey_Text", "ApiKey_Description", "ApiKey_Configuration") VALUES ($1, $2, $3) RETURNING "ApiKey_Id" INTO "ApiKey_Id";
    ELSE
        UPDATE "ApiKeys" K SET "ApiKey_Text" = $1, "ApiKey_Description" = $2, "ApiKey_Configuration" = $3 WHERE K."ApiKey_Id" = $4;
    END IF;
END $$;

CREATE PROCEDURE "ApiKeys_DeleteApiKey"("ApiKey_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ApiKeys" K WHERE K."ApiKey_Id" = $1 $$;

CREATE FUNCTION "ApiKeys_GetApiKey"("ApiKey_Id" integer) RETURNS SETOF "ApiKeys"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ApiKeys" K WHERE K."ApiKey_Id" = $1 $$;

CREATE FUNCTION "ApiKeys_GetApiKeyByName"("ApiKey_Text" varchar) RETURNS SETOF "ApiKeys"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ApiKeys" K WHERE K."ApiKey_Text" = $1 $$;

CREATE FUNCTION "ApiKeys_GetApiKeys"() RETURNS SETOF "ApiKeys"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ApiKeys" ORDER BY "ApiKey_Id" $$;

CREATE PROCEDURE "ApiKeys_LogRequest"("ApiKey_Text" varchar, "Request_Date" timestamptz, "Request_Url" text, "Request_Method" varchar,
    "Request_Ip_Address" varchar, "Response_StatusCode" integer, "Request_Body" bytea, "Response_Body" bytea)
LANGUAGE sql AS $$
    INSERT INTO "ApiKeyAccessLogs" ("ApiKey_Text", "Request_Date", "Request_Url", "Request_Method", "Request_Ip_Address", "Response_StatusCode",
        "Request_Body", "Response_Body")
    VALUES ($1, COALESCE($2, now()), $3, $4, $5, $6, $7, $8)
$$;

CREATE FUNCTION "ApiKeys_GetAccessLog"("ApiKeyAccessLog_Id" integer) RETURNS SETOF "ApiKeyAccessLogs"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ApiKeyAccessLogs" L WHERE L."ApiKeyAccessLog_Id" = $1 $$;

CREATE FUNCTION "ApiKeys_GetAccessLogs"("ApiKey_Id" integer, "Log_Count" integer) RETURNS SETOF "ApiKeyAccessLogs"
LANGUAGE sql STABLE AS $$
    SELECT L.* FROM "ApiKeyAccessLogs" L
     WHERE $1 IS NULL OR L."ApiKey_Text" = (SELECT K."ApiKey_Text" FROM "ApiKeys" K WHERE K."ApiKey_Id" = $1)
     ORDER BY L."ApiKeyAccessLog_Id" DESC LIMIT $2
$$;

-- Agent connections (inbound agents)
CREATE FUNCTION "AgentConnections_CreateConnection"("FromAddress_Text" varchar, INOUT "AgentConnection_Id" integer)
LANGUAGE sql AS $$ INSERT INTO "AgentConnections" ("FromAddress_Text") VALUES ($1) RETURNING "AgentConnection_Id" $$;

CREATE PROCEDURE "AgentConnections_DeactivateAll"()
LANGUAGE sql AS $$
    UPDATE "AgentConnections" C SET "ConnectionStatus_Code" = 'D', "Disconnected_Date" = now() WHERE C."Disconnected_Date" IS NULL
$$;

CREATE PROCEDURE "AgentConnections_DeleteConnection"("AgentConnection_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "AgentConnections" C WHERE C."AgentConnection_Id" = $1 $$;

CREATE FUNCTION "AgentConnections_GetConnections"("Max_Count" integer) RETURNS SETOF "AgentConnections"
LANGUAGE sql STABLE AS $$ SELECT * FROM "AgentConnections" ORDER BY "AgentConnection_Id" DESC LIMIT $1 $$;

CREATE PROCEDURE "AgentConnections_UpdateConnection"("AgentConnection_Id" integer, "Disconnected_Date" timestamptz, "ConnectionStatus_Code" char, "Details_Text" text)
LANGUAGE sql AS $$
    UPDATE "AgentConnections" C SET "Disconnected_Date" = $2, "ConnectionStatus_Code" = COALESCE($3, C."ConnectionStatus_Code"), "Details_Text" = $4
     WHERE C."AgentConnection_Id" = $1
$$;

-- Exclusive locks: requests for a token queue in order; the earliest request holds it.
CREATE FUNCTION "ExclusiveLocks_EnterLock"("Token_Name" varchar, "Execution_Id" integer, INOUT "Lock_Sequence" integer)
LANGUAGE sql AS $$ INSERT INTO "ExclusiveLocks" ("Token_Name", "Execution_Id") VALUES ($1, $2) RETURNING "Lock_Sequence" $$;

CREATE FUNCTION "ExclusiveLocks_TryAcquireLock"("Token_Name" varchar, "Lock_Sequence" integer, INOUT "Acquired_Indicator" boolean)
LANGUAGE sql AS $$
    UPDATE "ExclusiveLocks" L SET "Acquired_Indicator" = TRUE
     WHERE L."Token_Name" = $1 AND L."Lock_Sequence" = $2
       AND NOT EXISTS (SELECT 1 FROM "ExclusiveLocks" E WHERE E."Token_Name" = $1 AND E."Lock_Sequence" < $2);
    SELECT COALESCE((SELECT L."Acquired_Indicator" FROM "ExclusiveLocks" L WHERE L."Token_Name" = $1 AND L."Lock_Sequence" = $2), FALSE);
$$;

CREATE PROCEDURE "ExclusiveLocks_ReleaseLock"("Token_Name" varchar, "Lock_Sequence" integer)
LANGUAGE sql AS $$ DELETE FROM "ExclusiveLocks" L WHERE L."Token_Name" = $1 AND L."Lock_Sequence" = $2 $$;

-- Temporary files
CREATE PROCEDURE "TemporaryFiles_WriteFile"("File_Name" varchar, "Content_Bytes" bytea)
LANGUAGE sql AS $$
    INSERT INTO "TemporaryFiles" ("File_Name", "Content_Bytes") VALUES ($1, $2)
    ON CONFLICT ("File_Name") DO UPDATE SET "Content_Bytes" = EXCLUDED."Content_Bytes", "Modified_Date" = now()
$$;

CREATE PROCEDURE "TemporaryFiles_DeleteFile"("File_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "TemporaryFiles" F WHERE F."File_Name" = $1 $$;

CREATE FUNCTION "TemporaryFiles_GetFiles"("File_Name" varchar) RETURNS SETOF "TemporaryFiles"
LANGUAGE sql STABLE AS $$ SELECT * FROM "TemporaryFiles" F WHERE $1 IS NULL OR F."File_Name" = $1 ORDER BY F."File_Name" $$;
