-- Deployables of the older release model: the named parts of an application (its own, and those it
-- imports from other applications), which legacy plans and their action editors refer to by name.

CREATE TABLE "Deployables" (
    "Deployable_Id" serial PRIMARY KEY,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Deployable_Name" varchar NOT NULL,
    "DeployableType_Code" char(1) NOT NULL DEFAULT 'O',
    UNIQUE ("Application_Id", "Deployable_Name")
);

CREATE TABLE "DeployableImports" (
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Deployable_Id" integer NOT NULL REFERENCES "Deployables" ON DELETE CASCADE,
    PRIMARY KEY ("Application_Id", "Deployable_Id")
);

CREATE VIEW "DeployablesImported_Extended" AS
SELECT I."Application_Id", A."Application_Name", D."Deployable_Id", D."Deployable_Name",
       D."Application_Id" AS "ImportedFrom_Application_Id", F."Application_Name" AS "ImportedFrom_Application_Name"
  FROM "DeployableImports" I
       JOIN "Applications" A ON A."Application_Id" = I."Application_Id"
       JOIN "Deployables" D ON D."Deployable_Id" = I."Deployable_Id"
       JOIN "Applications" F ON F."Application_Id" = D."Application_Id";

-- A deployable with the name of its application (the deployable pages list every application's).
CREATE VIEW "Deployables_Extended" AS
SELECT D.*, A."Application_Name"
  FROM "Deployables" D
       JOIN "Applications" A ON A."Application_Id" = D."Application_Id";

-- A change script may belong to a deployable of its application (the older change script pages).
ALTER TABLE "DatabaseChangeScripts" ADD FOREIGN KEY ("Deployable_Id") REFERENCES "Deployables" ON DELETE SET NULL;
CREATE OR REPLACE VIEW "DatabaseChangeScripts_Extended" AS
SELECT S.*, A."Application_Name", R."Release_Number", R."Release_Name", R."Release_Sequence" AS "Numeric_Release_Number", D."Deployable_Name"
  FROM "DatabaseChangeScripts" S
       JOIN "Applications" A ON A."Application_Id" = S."Application_Id"
       JOIN "Releases" R ON R."Release_Id" = S."Release_Id"
       LEFT JOIN "Deployables" D ON D."Deployable_Id" = S."Deployable_Id";

CREATE FUNCTION "Applications_GetDeployables"("Application_Id" integer) RETURNS SETOF "Deployables_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Deployables_Extended" D WHERE $1 IS NULL OR D."Application_Id" = $1 ORDER BY D."Deployable_Name" $$;

CREATE FUNCTION "Applications_GetImportedDeployables"("Application_Id" integer) RETURNS SETOF "DeployablesImported_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "DeployablesImported_Extended" D WHERE D."Application_Id" = $1 ORDER BY D."Deployable_Name" $$;

CREATE FUNCTION "Applications_CreateOrUpdateDeployable"(INOUT "Deployable_Id" integer, "Application_Id" integer, "Deployable_Name" varchar, "DeployableType_Code" char)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "Deployables" ("Application_Id", "Deployable_Name", "DeployableType_Code")
        VALUES ($2, $3, COALESCE($4, 'O')) RETURNING "Deployable_Id" INTO "Deployable_Id";
    ELSE
        UPDATE "Deployables" D SET "Deployable_Name" = $3, "DeployableType_Code" = COALESCE($4, D."DeployableType_Code") WHERE D."Deployable_Id" = $1;
    END IF;
END $$;
