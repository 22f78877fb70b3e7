-- Setup templates: the named recommended settings an application can be set up from
CREATE TABLE "SetupTemplates" (
    "SetupTemplate_Id" serial PRIMARY KEY,
    "SetupTemplate_Name" varchar NOT NULL UNIQUE,
    "SetupTemplate_Configuration" xml,
    "BuiltIn_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE FUNCTION "SetupTemplates_GetSetupTemplates"() RETURNS SETOF "SetupTemplates"
LANGUAGE sql STABLE AS $$ SELECT * FROM "SetupTemplates" ORDER BY "SetupTemplate_Name" $$;

CREATE FUNCTION "SetupTemplates_GetSetupTemplateByName"("SetupTemplate_Name" varchar) RETURNS SETOF "SetupTemplates"
LANGUAGE sql STABLE AS $$ SELECT * FROM "SetupTemplates" T WHERE T."SetupTemplate_Name" = $1 $$;

CREATE FUNCTION "SetupTemplates_CreateOrUpdateSetupTemplate"("SetupTemplate_Name" varchar, "SetupTemplate_Configuration" xml,
    "BuiltIn_Indicator" boolean, INOUT "SetupTemplate_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $4 IS NULL THEN
        INSERT INTO "SetupTemplates" ("SetupTemplate_Name", "SetupTemplate_Configuration", "BuiltIn_Indicator")
        VALUES ($1, $2, COALESCE($3, FALSE)) RETURNING "SetupTemplate_Id" INTO "SetupTemplate_Id";
    ELSE
        UPDATE "SetupTemplates" T SET "SetupTemplate_Name" = $1, "SetupTemplate_Configuration" = $2, "BuiltIn_Indicator" = COALESCE($3, FALSE)
         WHERE T."SetupTemplate_Id" = $4;
    END IF;
END $$;

CREATE PROCEDURE "SetupTemplates_DeleteSetupTemplate"("SetupTemplate_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "SetupTemplates" T WHERE T."SetupTemplate_Id" = $1 $$;
