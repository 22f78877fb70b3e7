-- Configuration files: a file of an application, its instances (one per environment or
-- template), and numbered versions; a version number spans the file, each version row holds
-- the contents of one instance changed in it.

CREATE TABLE "ConfigurationFiles" (
    "ConfigurationFile_Id" serial PRIMARY KEY,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "FilePath_Text" varchar NOT NULL,
    "ConfigurationFile_Name" varchar,
    "Description_Text" text,
    "ConfigType_Code" char(1),
    "VariableReplacement_Code" char(1),
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "ConfigurationFileInstances" (
    "ConfigurationFile_Id" integer NOT NULL REFERENCES "ConfigurationFiles" ON DELETE CASCADE,
    "Instance_Name" varchar NOT NULL,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE SET NULL,
    "Template_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Template_Instance_Name" varchar,
    "TransformType_Code" char(1),
    "EditorType_Code" char(1),
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    PRIMARY KEY ("ConfigurationFile_Id", "Instance_Name")
);

CREATE TABLE "ConfigurationFileVersions" (
    "ConfigurationFile_Id" integer NOT NULL,
    "Instance_Name" varchar NOT NULL,
    "Version_Number" integer NOT NULL,
    "VersionNotes_Text" varchar,
    "File_Date" timestamptz NOT NULL DEFAULT now(),
    "File_Bytes" bytea NOT NULL,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("ConfigurationFile_Id", "Instance_Name", "Version_Number"),
    FOREIGN KEY ("ConfigurationFile_Id", "Instance_Name") REFERENCES "ConfigurationFileInstances" ON DELETE CASCADE
);

CREATE TABLE "ConfigurationFileDeployments" (
    "ConfigurationFileDeployment_Id" serial PRIMARY KEY,
    "Execution_Id" integer REFERENCES "Executions" ON DELETE SET NULL,
    "ConfigurationFile_Id" integer NOT NULL REFERENCES "ConfigurationFiles" ON DELETE CASCADE,
    "Instance_Name" varchar NOT NULL,
    "Version_Number" integer,
    "Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    "DeployedTo_Path" varchar,
    "DeployedBy_User_Name" varchar,
    "DeployedOn_Date" timestamptz NOT NULL DEFAULT now()
);

ALTER TABLE "ReleaseConfigurationFiles"
    ADD FOREIGN KEY ("ConfigurationFile_Id") REFERENCES "ConfigurationFiles" ON DELETE CASCADE;

CREATE VIEW "ConfigurationFiles_Extended" AS
SELECT CF.*,
       (SELECT max(V."Version_Number") FROM "ConfigurationFileVersions" V WHERE V."ConfigurationFile_Id" = CF."ConfigurationFile_Id") AS "LatestVersion_Version_Number",
       LD."DeployedOn_Date" AS "LatestDeployment_DeployedOn_Date", LD."Server_Name" AS "LatestDeployment_Server_Name"
  FROM "ConfigurationFiles" CF
       LEFT JOIN LATERAL (SELECT D."DeployedOn_Date", S."Server_Name" FROM "ConfigurationFileDeployments" D
                            LEFT JOIN "Servers" S ON S."Server_Id" = D."Server_Id"
                           WHERE D."ConfigurationFile_Id" = CF."ConfigurationFile_Id"
                           ORDER BY D."ConfigurationFileDeployment_Id" DESC LIMIT 1) LD ON TRUE;

CREATE VIEW "ConfigurationFileInstances_Extended" AS
SELECT CFI.*, CF."Application_Id", E."Display_Sequence", LV."Version_Number" AS "LatestVersion_Version_Number", LV."File_Bytes" AS "LatestVersion_File_Bytes"
  FROM "ConfigurationFileInstances" CFI
       JOIN "ConfigurationFiles" CF ON CF."ConfigurationFile_Id" = CFI."ConfigurationFile_Id"
       LEFT JOIN "Environments" E ON E."Environment_Id" = CFI."Environment_Id"
       LEFT JOIN LATERAL (SELECT V."Version_Number", V."File_Bytes" FROM "ConfigurationFileVersions" V
                           WHERE V."ConfigurationFile_Id" = CFI."ConfigurationFile_Id" AND V."Instance_Name" = CFI."Instance_Name"
                           ORDER BY V."Version_Number" DESC LIMIT 1) LV ON TRUE;

CREATE VIEW "ConfigurationFileVersions_Combined" AS
SELECT V."ConfigurationFile_Id", V."Version_Number", max(V."VersionNotes_Text") AS "VersionNotes_Text",
       max(V."CreatedBy_User_Name") AS "Version_CreatedBy_User_Name", max(V."CreatedOn_Date") AS "Version_CreatedOn_Date"
  FROM "ConfigurationFileVersions" V
 GROUP BY V."ConfigurationFile_Id", V."Version_Number";

CREATE VIEW "ConfigurationFileVersions_ModifiedInstances" AS
SELECT V."ConfigurationFile_Id", V."Version_Number", V."Instance_Name" FROM "ConfigurationFileVersions" V;

CREATE VIEW "ConfigurationFileVersions_Extended" AS
SELECT V.*, CFI."Environment_Id", CFI."Template_Instance_Name", CF."FilePath_Text", CF."Application_Id", A."ApplicationGroup_Id"
  FROM "ConfigurationFileVersions" V
       JOIN "ConfigurationFileInstances" CFI ON CFI."ConfigurationFile_Id" = V."ConfigurationFile_Id" AND CFI."Instance_Name" = V."Instance_Name"
       JOIN "ConfigurationFiles" CF ON CF."ConfigurationFile_Id" = V."ConfigurationFile_Id"
       JOIN "Applications" A ON A."Application_Id" = CF."Application_Id";

CREATE VIEW "ConfigurationFileDeployments_Extended" AS
SELECT D.*, CF."Application_Id", CF."ConfigurationFile_Name", CF."FilePath_Text", S."Server_Name",
       X."Environment_Name", X."Build_Number", X."Release_Name"
  FROM "ConfigurationFileDeployments" D
       JOIN "ConfigurationFiles" CF ON CF."ConfigurationFile_Id" = D."ConfigurationFile_Id"
       LEFT JOIN "Servers" S ON S."Server_Id" = D."Server_Id"
       LEFT JOIN "Executions_Extended" X ON X."Execution_Id" = D."Execution_Id";

CREATE FUNCTION "ConfigurationFiles_CreateConfigurationFile"("Application_Id" integer, "FilePath_Text" varchar, "ConfigurationFile_Name" varchar,
    "Description_Text" text, "ConfigType_Code" char, "VariableReplacement_Code" char, INOUT "ConfigurationFile_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFiles" ("Application_Id", "FilePath_Text", "ConfigurationFile_Name", "Description_Text", "ConfigType_Code",
        "VariableReplacement_Code", "CreatedBy_User_Name", "ModifiedBy_User_Name")
    VALUES ($1, $2, $3, $4, $5, $6, "Session_GetUserName"(), "Session_GetUserName"())
    RETURNING "ConfigurationFile_Id"
$$;

CREATE FUNCTION "ConfigurationFiles_ImportConfigurationFile"("Application_Id" integer, "FilePath_Text" varchar, "ConfigurationFile_Name" varchar,
    "Description_Text" text, "Active_Indicator" boolean, "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz, "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz, "ConfigType_Code" char, "VariableReplacement_Code" char, INOUT "ConfigurationFile_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFiles" ("Application_Id", "FilePath_Text", "ConfigurationFile_Name", "Description_Text", "Active_Indicator",
        "CreatedBy_User_Name", "CreatedOn_Date", "ModifiedBy_User_Name", "ModifiedOn_Date", "ConfigType_Code", "VariableReplacement_Code")
    VALUES ($1, $2, $3, $4, COALESCE($5, TRUE), $6, COALESCE($7, now()), $8, COALESCE($9, now()), $10, $11)
    RETURNING "ConfigurationFile_Id"
$$;

CREATE PROCEDURE "ConfigurationFiles_UpdateConfigurationFile"("ConfigurationFile_Id" integer, "Active_Indicator" boolean, "ConfigurationFile_Name" varchar,
    "FilePath_Text" varchar, "Description_Text" text, "ConfigType_Code" char, "VariableReplacement_Code" char)
LANGUAGE sql AS $$
    UPDATE "ConfigurationFiles" CF
       SET "Active_Indicator" = COALESCE($2, CF."Active_Indicator"), "ConfigurationFile_Name" = COALESCE($3, CF."ConfigurationFile_Name"),
           "FilePath_Text" = COALESCE($4, CF."FilePath_Text"), "Description_Text" = COALESCE($5, CF."Description_Text"),
           "ConfigType_Code" = COALESCE($6, CF."ConfigType_Code"), "VariableReplacement_Code" = COALESCE($7, CF."VariableReplacement_Code"),
           "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
     WHERE CF."ConfigurationFile_Id" = $1
$$;

CREATE PROCEDURE "ConfigurationFiles_PurgeConfigurationFile"("ConfigurationFile_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ConfigurationFiles" CF WHERE CF."ConfigurationFile_Id" = $1 $$;

CREATE PROCEDURE "ConfigurationFiles_CreateConfigurationFileInstance"("ConfigurationFile_Id" integer, "Instance_Name" varchar, "Environment_Id" integer,
    "Template_Indicator" boolean, "Template_Instance_Name" varchar, "TransformType_Code" char, "EditorType_Code" char)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFileInstances" ("ConfigurationFile_Id", "Instance_Name", "Environment_Id", "Template_Indicator", "Template_Instance_Name",
        "TransformType_Code", "EditorType_Code")
    VALUES ($1, $2, $3, COALESCE($4, FALSE), $5, $6, $7)
$$;

CREATE PROCEDURE "ConfigurationFiles_ImportConfigurationFileInstance"("ConfigurationFile_Id" integer, "Instance_Name" varchar, "Active_Indicator" boolean,
    "Environment_Id" integer, "Template_Indicator" boolean, "Template_Instance_Name" varchar, "TransformType_Code" char, "EditorType_Code" char)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFileInstances" ("ConfigurationFile_Id", "Instance_Name", "Active_Indicator", "Environment_Id", "Template_Indicator",
        "Template_Instance_Name", "TransformType_Code", "EditorType_Code")
    VALUES ($1, $2, COALESCE($3, TRUE), $4, COALESCE($5, FALSE), $6, $7, $8)
$$;

CREATE PROCEDURE "ConfigurationFiles_UpdateConfigurationFileInstance"("ConfigurationFile_Id" integer, "Instance_Name" varchar, "Environment_Id" integer,
    "Active_Indicator" boolean, "Template_Instance_Name" varchar, "TransformType_Code" char, "EditorType_Code" char)
LANGUAGE sql AS $$
    UPDATE "ConfigurationFileInstances" CFI
       SET "Environment_Id" = $3, "Active_Indicator" = COALESCE($4, CFI."Active_Indicator"), "Template_Instance_Name" = $5,
           "TransformType_Code" = $6, "EditorType_Code" = COALESCE($7, CFI."EditorType_Code")
     WHERE CFI."ConfigurationFile_Id" = $1 AND CFI."Instance_Name" = $2
$$;

-- Removes an instance; with UnlinkTemplate_Indicator, instances built on it stop naming it as their template.
CREATE PROCEDURE "ConfigurationFiles_PurgeConfigurationFileInstance"("ConfigurationFile_Id" integer, "Instance_Name" varchar, "UnlinkTemplate_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF COALESCE($3, FALSE) THEN
        UPDATE "ConfigurationFileInstances" CFI SET "Template_Instance_Name" = NULL
         WHERE CFI."ConfigurationFile_Id" = $1 AND CFI."Template_Instance_Name" = $2;
    END IF;
    DELETE FROM "ConfigurationFileInstances" CFI WHERE CFI."ConfigurationFile_Id" = $1 AND CFI."Instance_Name" = $2;
END $$;

-- ConfigurationFiles_Xml: <ConfigFiles><Version Instance_Name="" VersionNotes_Text="" File_Bytes="base64"/>...</ConfigFiles>.
-- All instances in it get the file's next version number; ReleaseNumbers_Csv names releases
-- of the file's application that then use that version.
CREATE PROCEDURE "ConfigurationFiles_CreateConfigurationFileVersions"("ConfigurationFile_Id" integer, "ConfigurationFiles_Xml" xml, "ReleaseNumbers_Csv" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    version integer;
BEGIN
    SELECT COALESCE(max(V."Version_Number"), 0) + 1 INTO version FROM "ConfigurationFileVersions" V WHERE V."ConfigurationFile_Id" = $1;

    INSERT INTO "ConfigurationFileVersions" ("ConfigurationFile_Id", "Instance_Name", "Version_Number", "VersionNotes_Text", "File_Bytes", "CreatedBy_User_Name")
    SELECT $1, (xpath('/Version/@Instance_Name', x))[1]::text, version, (xpath('/Version/@VersionNotes_Text', x))[1]::text,
           decode(COALESCE((xpath('/Version/@File_Bytes', x))[1]::text, ''), 'base64'), "Session_GetUserName"()
      FROM unnest(xpath('/ConfigFiles/Version', $2)) x;

    INSERT INTO "ReleaseConfigurationFiles" ("Release_Id", "ConfigurationFile_Id", "Version_Number")
    SELECT R."Release_Id", $1, version
      FROM "Releases" R JOIN "ConfigurationFiles" CF ON CF."Application_Id" = R."Application_Id" AND CF."ConfigurationFile_Id" = $1
     WHERE R."Release_Number" IN (SELECT trim(n) FROM unnest(string_to_array($3, ',')) n)
    ON CONFLICT ("Release_Id", "ConfigurationFile_Id") DO UPDATE SET "Version_Number" = EXCLUDED."Version_Number";
END $$;

CREATE PROCEDURE "ConfigurationFiles_ImportConfigurationFileVersion"("ConfigurationFile_Id" integer, "Instance_Name" varchar, "Version_Number" integer,
    "VersionNotes_Text" varchar, "File_Date" timestamptz, "File_Bytes" bytea, "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFileVersions" VALUES ($1, $2, $3, $4, COALESCE($5, now()), $6, $7, COALESCE($8, now()))
$$;

-- Each instance gets a row for every version number of the file, carrying its previous contents
-- forward where it was not changed.
CREATE PROCEDURE "ConfigurationFiles_FillVersionGaps"("ConfigurationFile_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFileVersions" ("ConfigurationFile_Id", "Instance_Name", "Version_Number", "VersionNotes_Text", "File_Date", "File_Bytes",
        "CreatedBy_User_Name", "CreatedOn_Date")
    SELECT CFI."ConfigurationFile_Id", CFI."Instance_Name", N."Version_Number", P."VersionNotes_Text", P."File_Date", P."File_Bytes", P."CreatedBy_User_Name", P."CreatedOn_Date"
      FROM "ConfigurationFileInstances" CFI
           CROSS JOIN (SELECT DISTINCT V."Version_Number" FROM "ConfigurationFileVersions" V WHERE V."ConfigurationFile_Id" = $1) N
           JOIN LATERAL (SELECT * FROM "ConfigurationFileVersions" V
                          WHERE V."ConfigurationFile_Id" = CFI."ConfigurationFile_Id" AND V."Instance_Name" = CFI."Instance_Name"
                            AND V."Version_Number" < N."Version_Number"
                          ORDER BY V."Version_Number" DESC LIMIT 1) P ON TRUE
     WHERE CFI."ConfigurationFile_Id" = $1
       AND NOT EXISTS (SELECT 1 FROM "ConfigurationFileVersions" V WHERE V."ConfigurationFile_Id" = $1 AND V."Instance_Name" = CFI."Instance_Name"
                                                                   AND V."Version_Number" = N."Version_Number")
$$;

CREATE FUNCTION "ConfigurationFiles_GetConfigurationFileInstances"("Application_Id" integer, "Active_Indicator" boolean) RETURNS SETOF "ConfigurationFileInstances_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ConfigurationFileInstances_Extended" CFI
     WHERE ($1 IS NULL OR CFI."Application_Id" = $1) AND ($2 IS NULL OR CFI."Active_Indicator" = $2)
     ORDER BY CFI."ConfigurationFile_Id", CFI."Instance_Name"
$$;

-- A version of an instance: the latest at or below Version_Number (the latest when it is null).
CREATE FUNCTION "ConfigurationFiles_GetConfigurationFileVersion"("ConfigurationFile_Id" integer, "Instance_Name" varchar, "Version_Number" integer)
RETURNS SETOF "ConfigurationFileVersions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ConfigurationFileVersions_Extended" V
     WHERE V."ConfigurationFile_Id" = $1 AND V."Instance_Name" = $2 AND ($3 IS NULL OR V."Version_Number" <= $3)
     ORDER BY V."Version_Number" DESC LIMIT 1
$$;

CREATE FUNCTION "ConfigurationFiles_GetConfigurationFileVersions"("ConfigurationFile_Id" integer, "Instance_Name" varchar)
RETURNS SETOF "ConfigurationFileVersions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ConfigurationFileVersions_Extended" V
     WHERE V."ConfigurationFile_Id" = $1 AND ($2 IS NULL OR V."Instance_Name" = $2)
     ORDER BY V."Version_Number" DESC, V."Instance_Name"
$$;

CREATE FUNCTION "ConfigurationFiles_DeployConfigurationFile"("Execution_Id" integer, "ConfigurationFile_Id" integer, "Instance_Name" varchar,
    "Version_Number" integer, "Server_Id" integer, "DeployedTo_Path" varchar, "DeployedBy_User_Name" varchar, INOUT "ConfigurationFileDeployment_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFileDeployments" ("Execution_Id", "ConfigurationFile_Id", "Instance_Name", "Version_Number", "Server_Id", "DeployedTo_Path",
        "DeployedBy_User_Name")
    VALUES ($1, $2, $3, $4, $5, $6, COALESCE($7, "Session_GetUserName"()))
    RETURNING "ConfigurationFileDeployment_Id"
$$;

CREATE FUNCTION "ConfigurationFiles_GetConfigurationFileDeployments"("Application_Id" integer, "ConfigurationFile_Id" integer, "Instance_Name" varchar,
    "Server_Id" integer, "File_Count" integer) RETURNS SETOF "ConfigurationFileDeployments_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ConfigurationFileDeployments_Extended" D
     WHERE ($1 IS NULL OR D."Application_Id" = $1) AND ($2 IS NULL OR D."ConfigurationFile_Id" = $2)
       AND ($3 IS NULL OR D."Instance_Name" = $3) AND ($4 IS NULL OR D."Server_Id" = $4)
     ORDER BY D."ConfigurationFileDeployment_Id" DESC LIMIT $5
$$;
