-- The plans and modules (OtterScript, stored as bytes) that the plan pages create, rename and edit:
-- a plan belongs to an application or, with none, is global; its environment sets who may see it.
CREATE TABLE "Plans" (
    "Plan_Id" serial PRIMARY KEY,
    "Plan_Name" varchar NOT NULL,
    "Application_Id" integer REFERENCES "Applications",
    "Environment_Id" integer REFERENCES "Environments",
    "PlanType_Code" char(1) NOT NULL CHECK ("PlanType_Code" IN ('D', 'T')),
    "Plan_Bytes" bytea NOT NULL DEFAULT ''
);

CREATE VIEW "Plans_Extended" AS
SELECT P.*, A."Application_Name", E."Environment_Name"
  FROM "Plans" P
  LEFT JOIN "Applications" A ON A."Application_Id" = P."Application_Id"
  LEFT JOIN "Environments" E ON E."Environment_Id" = P."Environment_Id";

CREATE FUNCTION "Plans_GetPlan"("Plan_Id" integer) RETURNS SETOF "Plans_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Plans_Extended" WHERE "Plan_Id" = $1
$$;

CREATE FUNCTION "Plans_CreatePlan"("Plan_Name" varchar, "Application_Id" integer, "Environment_Id" integer,
    "PlanType_Code" char, "Plan_Bytes" bytea, INOUT "Plan_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Plans" ("Plan_Name", "Application_Id", "Environment_Id", "PlanType_Code", "Plan_Bytes")
    VALUES ($1, $2, $3, $4, COALESCE($5, ''))
    RETURNING "Plan_Id"
$$;

CREATE PROCEDURE "Plans_UpdatePlan"("Plan_Id" integer, "Plan_Name" varchar, "Plan_Bytes" bytea, "Environment_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Plans"
       SET "Plan_Name" = $2, "Plan_Bytes" = COALESCE($3, "Plan_Bytes"), "Environment_Id" = $4
     WHERE "Plan_Id" = $1
$$;
