-- Variable value renderers: how a variable's value is shown on overview pages, by application or group
CREATE TABLE "VariableValueRenderers" (
    "VariableValueRenderer_Id" serial PRIMARY KEY,
    "Variable_Name" varchar NOT NULL,
    "Render_Text" text,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE CASCADE
);

CREATE VIEW "VariableValueRenderers_Extended" AS
SELECT V.*, A."Application_Name", G."ApplicationGroup_Name"
  FROM "VariableValueRenderers" V
       LEFT JOIN "Applications" A ON A."Application_Id" = V."Application_Id"
       LEFT JOIN "ApplicationGroups" G ON G."ApplicationGroup_Id" = V."ApplicationGroup_Id";

CREATE FUNCTION "VariableValueRenderers_GetVariableValueRenderers"() RETURNS SETOF "VariableValueRenderers_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "VariableValueRenderers_Extended" ORDER BY "Variable_Name", "VariableValueRenderer_Id" $$;

CREATE FUNCTION "VariableValueRenderers_GetVariableValueRenderer"("VariableValueRenderer_Id" integer) RETURNS SETOF "VariableValueRenderers_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "VariableValueRenderers_Extended" V WHERE V."VariableValueRenderer_Id" = $1 $$;

CREATE FUNCTION "VariableValueRenderers_CreateOrUpdateVariableValueRenderer"("Variable_Name" varchar, "Render_Text" text,
    "Application_Id" integer, "ApplicationGroup_Id" integer, INOUT "VariableValueRenderer_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $5 IS NULL THEN
        INSERT INTO "VariableValueRenderers" ("Variable_Name", "Render_Text", "Application_Id", "ApplicationGroup_Id")
        VALUES ($1, $2, $3, $4) RETURNING "VariableValueRenderer_Id" INTO "VariableValueRenderer_Id";
    ELSE
        UPDATE "VariableValueRenderers" V SET "Variable_Name" = $1, "Render_Text" = $2, "Application_Id" = $3, "ApplicationGroup_Id" = $4
         WHERE V."VariableValueRenderer_Id" = $5;
    END IF;
END $$;

CREATE PROCEDURE "VariableValueRenderers_DeleteVariableValueRenderer"("VariableValueRenderer_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "VariableValueRenderers" V WHERE V."VariableValueRenderer_Id" = $1 $$;
