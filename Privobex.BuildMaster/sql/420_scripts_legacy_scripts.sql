-- The legacy script library (/administration/legacy-scripts): named scripts of a script type, their
-- versions (the text, newest last), the parameters they take and the ambient variables set for them.

CREATE TABLE "Scripts" (
    "Script_Id" serial PRIMARY KEY,
    "Script_Name" varchar NOT NULL,
    "Description_Text" text,
    "ScriptType_Code" varchar NOT NULL,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "AutoSync_Indicator" boolean NOT NULL DEFAULT TRUE,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "ScriptVersions" (
    "Script_Id" integer NOT NULL REFERENCES "Scripts" ON DELETE CASCADE,
    "Version_Number" integer NOT NULL,
    "Script_Bytes" bytea NOT NULL,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Script_Id", "Version_Number")
);

CREATE TABLE "ScriptParameters" (
    "Script_Id" integer NOT NULL REFERENCES "Scripts" ON DELETE CASCADE,
    "Parameter_Name" varchar NOT NULL,
    "ParameterType_Code" varchar NOT NULL,
    "DefaultValue_Text" text,
    "Description_Text" text,
    PRIMARY KEY ("Script_Id", "Parameter_Name")
);

CREATE TABLE "ScriptVariables" (
    "Script_Id" integer NOT NULL REFERENCES "Scripts" ON DELETE CASCADE,
    "ScriptVariable_Name" varchar NOT NULL,
    "Value_Text" text NOT NULL,
    PRIMARY KEY ("Script_Id", "ScriptVariable_Name")
);

CREATE VIEW "Scripts_Extended" AS
SELECT S.*, V."Script_Bytes" AS "LatestVersion_Bytes"
  FROM "Scripts" S
       LEFT JOIN LATERAL (SELECT * FROM "ScriptVersions" V WHERE V."Script_Id" = S."Script_Id"
                           ORDER BY V."Version_Number" DESC LIMIT 1) V ON TRUE;

-- The scripts of a type (all types when null), active ones only unless inactive ones are asked for.
CREATE FUNCTION "Scripts_GetScripts"("ScriptType_Code" varchar, "IncludeInactive_Indicator" boolean) RETURNS SETOF "Scripts_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Scripts_Extended" S
     WHERE ($1 IS NULL OR S."ScriptType_Code" = $1) AND (S."Active_Indicator" OR COALESCE($2, FALSE))
     ORDER BY S."Script_Name"
$$;

-- Creates a script (no id) or updates one; returns its id.
CREATE FUNCTION "Scripts_CreateOrUpdateScript"(INOUT "Script_Id" integer, "Script_Name" varchar, "Description_Text" text,
    "ScriptType_Code" varchar, "Active_Indicator" boolean, "AutoSync_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF "Script_Id" IS NULL THEN
        INSERT INTO "Scripts" ("Script_Name", "Description_Text", "ScriptType_Code", "Active_Indicator", "AutoSync_Indicator", "CreatedBy_User_Name", "ModifiedBy_User_Name")
        VALUES ($2, $3, $4, COALESCE($5, TRUE), COALESCE($6, TRUE), "Session_GetUserName"(), "Session_GetUserName"())
        RETURNING "Scripts"."Script_Id" INTO "Script_Id";
    ELSE
        UPDATE "Scripts" S
           SET "Script_Name" = $2, "Description_Text" = $3, "ScriptType_Code" = COALESCE($4, S."ScriptType_Code"),
               "Active_Indicator" = COALESCE($5, S."Active_Indicator"), "AutoSync_Indicator" = COALESCE($6, S."AutoSync_Indicator"),
               "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
         WHERE S."Script_Id" = $1;
    END IF;
END $$;

-- Stores the text as the script's next version (or as the version given).
CREATE PROCEDURE "Scripts_CreateVersion"("Version_Number" integer, "Script_Id" integer, "Script_Bytes" bytea)
LANGUAGE sql AS $$
    INSERT INTO "ScriptVersions" ("Script_Id", "Version_Number", "Script_Bytes", "CreatedBy_User_Name")
    VALUES ($2, COALESCE($1, (SELECT COALESCE(max(V."Version_Number"), 0) + 1 FROM "ScriptVersions" V WHERE V."Script_Id" = $2)), $3, "Session_GetUserName"());
    UPDATE "Scripts" S SET "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now() WHERE S."Script_Id" = $2;
$$;

CREATE PROCEDURE "Scripts_CreateOrUpdateParameter"("Script_Id" integer, "Parameter_Name" varchar, "ParameterType_Code" varchar,
    "DefaultValue_Text" text, "Description_Text" text)
LANGUAGE sql AS $$
    INSERT INTO "ScriptParameters" ("Script_Id", "Parameter_Name", "ParameterType_Code", "DefaultValue_Text", "Description_Text")
    VALUES ($1, $2, $3, $4, $5)
    ON CONFLICT ("Script_Id", "Parameter_Name") DO UPDATE
       SET "ParameterType_Code" = $3, "DefaultValue_Text" = $4, "Description_Text" = $5
$$;

CREATE PROCEDURE "Scripts_CreateOrUpdateVariable"("Script_Id" integer, "ScriptVariable_Name" varchar, "Value_Text" text)
LANGUAGE sql AS $$
    INSERT INTO "ScriptVariables" ("Script_Id", "ScriptVariable_Name", "Value_Text") VALUES ($1, $2, $3)
    ON CONFLICT ("Script_Id", "ScriptVariable_Name") DO UPDATE SET "Value_Text" = $3
$$;

CREATE PROCEDURE "Scripts_DeleteParameter"("Script_Id" integer, "Parameter_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "ScriptParameters" P WHERE P."Script_Id" = $1 AND P."Parameter_Name" = $2 $$;

CREATE PROCEDURE "Scripts_DeleteVariable"("Script_Id" integer, "ScriptVariable_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "ScriptVariables" V WHERE V."Script_Id" = $1 AND V."ScriptVariable_Name" = $2 $$;

CREATE PROCEDURE "Scripts_DeleteScript"("Script_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Scripts" S WHERE S."Script_Id" = $1 $$;
