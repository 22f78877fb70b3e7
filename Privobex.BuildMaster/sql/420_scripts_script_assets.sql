-- Script assets and text templates of the older pages (/scripts/*, /administration/script-assets/*):
-- named files, global (no application) or of one application, kept as bytes.

CREATE TABLE "ScriptAssets" (
    "ScriptAsset_Id" serial PRIMARY KEY,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "ScriptAsset_Name" varchar NOT NULL,
    "Script_Text" bytea NOT NULL,
    "Description_Text" text,
    "ScriptType_Code" varchar,
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);
CREATE UNIQUE INDEX "ScriptAssets_Name" ON "ScriptAssets" (COALESCE("Application_Id", 0), lower("ScriptAsset_Name"));

CREATE TABLE "TextTemplates" (
    "TextTemplate_Id" serial PRIMARY KEY,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Template_Name" varchar NOT NULL,
    "Template_Bytes" bytea NOT NULL,
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);

-- The global scripts and, when an application is given, that application's as well.
CREATE FUNCTION "ScriptAssets_GetScripts"("Application_Id" integer) RETURNS SETOF "ScriptAssets"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ScriptAssets" S WHERE S."Application_Id" IS NULL OR S."Application_Id" = $1 ORDER BY S."ScriptAsset_Name"
$$;

CREATE FUNCTION "ScriptAssets_GetScript"("ScriptAsset_Id" integer) RETURNS SETOF "ScriptAssets"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ScriptAssets" S WHERE S."ScriptAsset_Id" = $1 $$;

-- The script of that name (any letter case) in the application, or the global one when no application is given.
CREATE FUNCTION "ScriptAssets_GetScriptByName"("ScriptAsset_Name" varchar, "Application_Id" integer) RETURNS SETOF "ScriptAssets"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ScriptAssets" S WHERE lower(S."ScriptAsset_Name") = lower($1) AND S."Application_Id" IS NOT DISTINCT FROM $2
$$;

-- Creates a script (no id) or replaces the name, application and content of one; returns its id.
CREATE FUNCTION "ScriptAssets_CreateOrUpdateScript"("ScriptAsset_Name" varchar, "Application_Id" integer, "Script_Text" bytea,
    "Description_Text" text, "ScriptType_Code" varchar, INOUT "ScriptAsset_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF "ScriptAsset_Id" IS NULL THEN
        INSERT INTO "ScriptAssets" ("Application_Id", "ScriptAsset_Name", "Script_Text", "Description_Text", "ScriptType_Code", "ModifiedBy_User_Name")
        VALUES ($2, $1, $3, $4, $5, "Session_GetUserName"())
        RETURNING "ScriptAssets"."ScriptAsset_Id" INTO "ScriptAsset_Id";
    ELSE
        UPDATE "ScriptAssets" S
           SET "ScriptAsset_Name" = $1, "Application_Id" = $2, "Script_Text" = $3,
               "Description_Text" = COALESCE($4, S."Description_Text"), "ScriptType_Code" = COALESCE($5, S."ScriptType_Code"),
               "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
         WHERE S."ScriptAsset_Id" = $6;
    END IF;
END $$;

CREATE PROCEDURE "ScriptAssets_DeleteScript"("ScriptAsset_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ScriptAssets" S WHERE S."ScriptAsset_Id" = $1 $$;

-- The global templates and, when an application is given, that application's as well.
CREATE FUNCTION "TextTemplates_GetTemplates"("Application_Id" integer) RETURNS SETOF "TextTemplates"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "TextTemplates" T WHERE T."Application_Id" IS NULL OR T."Application_Id" = $1 ORDER BY T."Template_Name"
$$;

CREATE FUNCTION "TextTemplates_GetTemplate"("TextTemplate_Id" integer) RETURNS SETOF "TextTemplates"
LANGUAGE sql STABLE AS $$ SELECT * FROM "TextTemplates" T WHERE T."TextTemplate_Id" = $1 $$;

CREATE PROCEDURE "TextTemplates_DeleteTemplate"("TextTemplate_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "TextTemplates" T WHERE T."TextTemplate_Id" = $1 $$;
