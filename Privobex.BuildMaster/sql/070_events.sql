-- Events that occurred (with their details) and the event listeners that react to them.

-- The events the program raises, with the names its event classes read their details by (detail1, detail2, ...; comma separated).
CREATE TABLE "Events" (
    "Event_Code" varchar PRIMARY KEY,
    "Event_Description" varchar,
    "DetailNames_Csv" varchar NOT NULL DEFAULT ''
);
INSERT INTO "Events" VALUES
    ('BLDNEW', 'Build Created', 'Build_Number,Release_Number'),
    ('BLDAPR', 'Build Approval Added', 'Approval_Id'),
    ('EXCCMP', 'Execution Completed', 'Execution_Id'),
    ('EXCFAL', 'Execution Failed', 'Execution_Id'),
    ('RELDPL', 'Release Deployed', 'Release_Number'),
    ('SRVERR', 'Server Error', 'Server_Id');

CREATE TABLE "EventOccurences" (
    "EventOccurence_Id" serial PRIMARY KEY,
    "Event_Code" varchar NOT NULL,
    "Application_Id" integer REFERENCES "Applications" ON DELETE SET NULL,
    "User_Name" varchar,
    "Occurence_Date" timestamptz NOT NULL DEFAULT now(),
    "Dispatched_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE TABLE "EventOccurenceDetails" (
    "EventOccurence_Id" integer NOT NULL REFERENCES "EventOccurences" ON DELETE CASCADE,
    "Detail_Name" varchar NOT NULL,
    "Detail_Value" text,
    PRIMARY KEY ("EventOccurence_Id", "Detail_Name")
);

CREATE TABLE "EventListeners" (
    "EventListener_Id" serial PRIMARY KEY,
    "EventListener_Description" text,
    "EventListener_Configuration" xml,
    "Owner_User_Name" varchar,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "PipelineStageName_Delimeter" varchar
);

CREATE TABLE "EventListenerEvents" (
    "EventListener_Id" integer NOT NULL REFERENCES "EventListeners" ON DELETE CASCADE,
    "Event_Code" varchar NOT NULL,
    PRIMARY KEY ("EventListener_Id", "Event_Code")
);

CREATE TABLE "EventListenerApplications" (
    "EventListener_Id" integer NOT NULL REFERENCES "EventListeners" ON DELETE CASCADE,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    PRIMARY KEY ("EventListener_Id", "Application_Id")
);

CREATE TABLE "EventListenerApplicationGroups" (
    "EventListener_Id" integer NOT NULL REFERENCES "EventListeners" ON DELETE CASCADE,
    "ApplicationGroup_Id" integer NOT NULL REFERENCES "ApplicationGroups" ON DELETE CASCADE,
    PRIMARY KEY ("EventListener_Id", "ApplicationGroup_Id")
);

CREATE TABLE "EventListenerStages" (
    "EventListener_Id" integer NOT NULL REFERENCES "EventListeners" ON DELETE CASCADE,
    "PipelineStage_Name" varchar NOT NULL,
    PRIMARY KEY ("EventListener_Id", "PipelineStage_Name")
);

ALTER TABLE "Executions" ADD FOREIGN KEY ("EventOccurrence_Id") REFERENCES "EventOccurences" ON DELETE SET NULL;

CREATE VIEW "EventOccurences_Extended" AS
SELECT O.*, E."Event_Description", A."Application_Name"
  FROM "EventOccurences" O
       LEFT JOIN "Events" E ON E."Event_Code" = O."Event_Code"
       LEFT JOIN "Applications" A ON A."Application_Id" = O."Application_Id";

CREATE VIEW "EventListeners_Extended" AS SELECT L.* FROM "EventListeners" L;

-- The details come as text (PostgresDatabaseContext passes DbType.Object so); each is stored under its event's name for it.
CREATE PROCEDURE "Events_RaiseEvent"("Event_Code" varchar, "Application_Id" integer, "detail1" text, "detail2" text, "detail3" text,
    "detail4" text, "detail5" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    occurence_id integer;
BEGIN
    INSERT INTO "EventOccurences" ("Event_Code", "Application_Id", "User_Name") VALUES ($1, $2, "Session_GetUserName"())
    RETURNING "EventOccurence_Id" INTO occurence_id;
    INSERT INTO "EventOccurenceDetails" ("EventOccurence_Id", "Detail_Name", "Detail_Value")
    SELECT occurence_id, N.name, (ARRAY[$3, $4, $5, $6, $7])[N.i]
      FROM "Events" E, unnest(string_to_array(E."DetailNames_Csv", ',')) WITH ORDINALITY N(name, i)
     WHERE E."Event_Code" = $1;
END $$;

-- The occurrences the Event Listener Dispatcher has not handed to the listeners yet, oldest first, marked as handed.
CREATE FUNCTION "Events_DispatchEventOccurrences"() RETURNS SETOF "EventOccurences_Extended"
LANGUAGE sql AS $$
    WITH D AS (UPDATE "EventOccurences" O SET "Dispatched_Indicator" = TRUE WHERE NOT O."Dispatched_Indicator" RETURNING O."EventOccurence_Id")
    SELECT X.* FROM "EventOccurences_Extended" X JOIN D ON D."EventOccurence_Id" = X."EventOccurence_Id" ORDER BY X."EventOccurence_Id"
$$;

CREATE FUNCTION "Events_GetEventOccurrences"("Application_Id" integer, "Event_Count" integer, "After_EventOccurence_Id" integer)
RETURNS SETOF "EventOccurences_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "EventOccurences_Extended" O
     WHERE ($1 IS NULL OR O."Application_Id" = $1) AND ($3 IS NULL OR O."EventOccurence_Id" > $3)
     ORDER BY O."EventOccurence_Id" DESC LIMIT $2
$$;

-- The lists are comma separated (stage names by PipelineStageName_Delimeter); each replaces the listener's list.
CREATE FUNCTION "EventListeners_CreateOrUpdateEventListener"("EventListener_Description" text, "EventListener_Configuration" xml, "Owner_User_Name" varchar,
    "Active_Indicator" boolean, "EventCodeList_Csv" text, "ApplicationIdList_Csv" text, "ApplicationGroupIdList_Csv" text,
    "PipelineStageNameList_Csv" text, "PipelineStageName_Delimeter" varchar, INOUT "EventListener_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $10 IS NULL THEN
        INSERT INTO "EventListeners" ("EventListener_Description", "EventListener_Configuration", "Owner_User_Name", "Active_Indicator", "PipelineStageName_Delimeter")
        VALUES ($1, $2, $3, COALESCE($4, TRUE), $9)
        RETURNING "EventListener_Id" INTO "EventListener_Id";
    ELSE
        UPDATE "EventListeners" L SET "EventListener_Description" = $1, "EventListener_Configuration" = $2, "Owner_User_Name" = $3,
               "Active_Indicator" = COALESCE($4, L."Active_Indicator"), "PipelineStageName_Delimeter" = $9
         WHERE L."EventListener_Id" = $10;
        DELETE FROM "EventListenerEvents" X WHERE X."EventListener_Id" = $10;
        DELETE FROM "EventListenerApplications" X WHERE X."EventListener_Id" = $10;
        DELETE FROM "EventListenerApplicationGroups" X WHERE X."EventListener_Id" = $10;
        DELETE FROM "EventListenerStages" X WHERE X."EventListener_Id" = $10;
    END IF;

    INSERT INTO "EventListenerEvents" SELECT DISTINCT "EventListener_Id", trim(x) FROM unnest(string_to_array($5, ',')) x WHERE trim(x) <> '';
    INSERT INTO "EventListenerApplications" SELECT DISTINCT "EventListener_Id", trim(x)::integer FROM unnest(string_to_array($6, ',')) x WHERE trim(x) <> '';
    INSERT INTO "EventListenerApplicationGroups" SELECT DISTINCT "EventListener_Id", trim(x)::integer FROM unnest(string_to_array($7, ',')) x WHERE trim(x) <> '';
    INSERT INTO "EventListenerStages" SELECT DISTINCT "EventListener_Id", trim(x) FROM unnest(string_to_array($8, COALESCE($9, ','))) x WHERE trim(x) <> '';
END $$;

CREATE PROCEDURE "EventListeners_DeleteEventListener"("EventListener_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "EventListeners" L WHERE L."EventListener_Id" = $1 $$;
