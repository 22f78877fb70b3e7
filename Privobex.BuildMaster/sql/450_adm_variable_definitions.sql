-- The older system variables (variable definitions): one text value for a name at one scope, global or
-- the application group, application, deployable, environment or server given, as the older variable
-- pages save them; the variable migration copies them to "Variables".

CREATE TABLE "VariableDefinitions" (
    "VariableDefinition_Id" serial PRIMARY KEY,
    "Variable_Name" varchar NOT NULL,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "Server_Id" integer REFERENCES "Servers" ON DELETE CASCADE,
    "ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE CASCADE,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Deployable_Id" integer REFERENCES "Deployables" ON DELETE CASCADE,
    "Value_Text" text,
    "ConvertExpressions_Indicator" boolean NOT NULL DEFAULT FALSE
);

-- A definition with the names of what it is scoped to, and its scope: the first of application group (AG),
-- application (A), deployable (D), environment (E) and server (S) it names, else global (G).
CREATE VIEW "VariableDefinitions_Extended" AS
SELECT V.*,
       CASE WHEN V."ApplicationGroup_Id" IS NOT NULL THEN 'AG' WHEN V."Application_Id" IS NOT NULL THEN 'A'
            WHEN V."Deployable_Id" IS NOT NULL THEN 'D' WHEN V."Environment_Id" IS NOT NULL THEN 'E'
            WHEN V."Server_Id" IS NOT NULL THEN 'S' ELSE 'G' END::varchar AS "Scope_Code",
       AG."ApplicationGroup_Name", A."Application_Name", D."Deployable_Name", E."Environment_Name", S."Server_Name"
  FROM "VariableDefinitions" V
       LEFT JOIN "ApplicationGroups" AG ON AG."ApplicationGroup_Id" = V."ApplicationGroup_Id"
       LEFT JOIN "Applications" A ON A."Application_Id" = V."Application_Id"
       LEFT JOIN "Deployables" D ON D."Deployable_Id" = V."Deployable_Id"
       LEFT JOIN "Environments" E ON E."Environment_Id" = V."Environment_Id"
       LEFT JOIN "Servers" S ON S."Server_Id" = V."Server_Id";

CREATE FUNCTION "Variables_GetVariableDefinition"("VariableDefinition_Id" integer) RETURNS SETOF "VariableDefinitions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "VariableDefinitions_Extended" V WHERE V."VariableDefinition_Id" = $1
$$;

CREATE FUNCTION "Variables_GetVariableDefinitions"() RETURNS SETOF "VariableDefinitions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "VariableDefinitions_Extended" V ORDER BY V."Variable_Name", V."VariableDefinition_Id"
$$;

-- Sets the value of the definition with the id, or when none is given of the name at the scope (the same
-- name and scope ids: that definition, else a new one); returns the definition's id.
CREATE FUNCTION "Variables_CreateOrUpdateVariableDefinition"(INOUT "VariableDefinition_Id" integer, "Variable_Name" varchar,
    "Environment_Id" integer, "Server_Id" integer, "ApplicationGroup_Id" integer, "Application_Id" integer, "Deployable_Id" integer,
    "Value_Text" text, "ConvertExpressions_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    UPDATE "VariableDefinitions" V SET "Value_Text" = $8, "ConvertExpressions_Indicator" = COALESCE($9, FALSE)
     WHERE ($1 IS NOT NULL AND V."VariableDefinition_Id" = $1)
        OR ($1 IS NULL AND V."Variable_Name" = $2 AND V."Environment_Id" IS NOT DISTINCT FROM $3 AND V."Server_Id" IS NOT DISTINCT FROM $4
            AND V."ApplicationGroup_Id" IS NOT DISTINCT FROM $5 AND V."Application_Id" IS NOT DISTINCT FROM $6
            AND V."Deployable_Id" IS NOT DISTINCT FROM $7)
    RETURNING V."VariableDefinition_Id" INTO "VariableDefinition_Id";
    IF NOT FOUND THEN
        INSERT INTO "VariableDefinitions" ("Variable_Name", "Environment_Id", "Server_Id", "ApplicationGroup_Id", "Application_Id",
               "Deployable_Id", "Value_Text", "ConvertExpressions_Indicator")
        VALUES ($2, $3, $4, $5, $6, $7, $8, COALESCE($9, FALSE))
        RETURNING "VariableDefinition_Id" INTO "VariableDefinition_Id";
    END IF;
END $$;

CREATE PROCEDURE "Variables_DeleteVariableDefinition"("VariableDefinition_Id" integer)
LANGUAGE sql AS $$
    DELETE FROM "VariableDefinitions" WHERE "VariableDefinition_Id" = $1
$$;
