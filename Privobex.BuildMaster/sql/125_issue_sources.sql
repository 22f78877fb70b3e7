-- Issue sources: where the issues of an application's (or group's, or every) release are pulled from
-- (a general execution in the service pulls them into "Issues").

CREATE TABLE "IssueSources" (
    "IssueSource_Id" serial PRIMARY KEY,
    "IssueSource_Name" varchar NOT NULL,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE CASCADE,
    "IssueSource_Configuration" xml NOT NULL,
    "Last_Pull_Date" timestamptz,
    "LastPull_Execution_Id" integer,
    "LastPull_Error_Text" text
);

CREATE VIEW "IssueSources_Extended" AS
SELECT S.*, A."Application_Name", G."ApplicationGroup_Name"
  FROM "IssueSources" S
       LEFT JOIN "Applications" A ON A."Application_Id" = S."Application_Id"
       LEFT JOIN "ApplicationGroups" G ON G."ApplicationGroup_Id" = S."ApplicationGroup_Id";

CREATE FUNCTION "IssueSources_GetIssueSource"("IssueSource_Id" integer) RETURNS SETOF "IssueSources_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "IssueSources_Extended" S WHERE S."IssueSource_Id" = $1 $$;

CREATE FUNCTION "IssueSources_GetIssueSources"("Application_Id" integer) RETURNS SETOF "IssueSources_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "IssueSources_Extended" S WHERE $1 IS NULL OR S."Application_Id" = $1 ORDER BY S."IssueSource_Name" $$;

CREATE FUNCTION "IssueSources_CreateOrUpdateIssueSource"("IssueSource_Name" varchar, "Application_Id" integer, "ApplicationGroup_Id" integer,
    "IssueSource_Configuration" xml, INOUT "IssueSource_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $5 IS NULL THEN
        INSERT INTO "IssueSources" ("IssueSource_Name", "Application_Id", "ApplicationGroup_Id", "IssueSource_Configuration")
        VALUES ($1, $2, $3, $4) RETURNING "IssueSource_Id" INTO "IssueSource_Id";
    ELSE
        UPDATE "IssueSources" S SET "IssueSource_Name" = $1, "Application_Id" = $2, "ApplicationGroup_Id" = $3, "IssueSource_Configuration" = $4
         WHERE S."IssueSource_Id" = $5;
    END IF;
END $$;

CREATE PROCEDURE "IssueSources_DeleteIssueSource"("IssueSource_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "IssueSources" S WHERE S."IssueSource_Id" = $1 $$;

CREATE PROCEDURE "IssueSources_UpdateLastPull"("IssueSource_Id" integer, "Last_Pull_Date" timestamptz, "LastPull_Execution_Id" integer, "LastPull_Error_Text" text)
LANGUAGE sql AS $$
    UPDATE "IssueSources" S SET "Last_Pull_Date" = $2, "LastPull_Execution_Id" = $3, "LastPull_Error_Text" = $4 WHERE S."IssueSource_Id" = $1
$$;
