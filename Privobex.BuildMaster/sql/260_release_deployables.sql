-- The deployables (255_deployables.sql) a release includes: its own, or another application's release it
-- references.

CREATE TABLE "ReleaseDeployables" (
    "Release_Id" integer NOT NULL REFERENCES "Releases" ON DELETE CASCADE,
    "Deployable_Id" integer NOT NULL REFERENCES "Deployables" ON DELETE CASCADE,
    "InclusionType_Code" char(1) NOT NULL,
    "Referenced_Release_Id" integer REFERENCES "Releases" ON DELETE SET NULL,
    PRIMARY KEY ("Release_Id", "Deployable_Id")
);

CREATE VIEW "ReleaseDeployables_Extended" AS
SELECT R."Application_Id", A."Application_Name", RD."Deployable_Id", D."Deployable_Name", RD."InclusionType_Code",
       RR."Application_Id" AS "Referenced_Application_Id", RA."Application_Name" AS "Referenced_Application_Name",
       RR."Pipeline_Name" AS "Referenced_Pipeline_Name", RD."Referenced_Release_Id", RR."Release_Name" AS "Referenced_Release_Name",
       RR."Release_Number" AS "Referenced_Release_Number", RD."Release_Id", R."Release_Number"
  FROM "ReleaseDeployables" RD
       JOIN "Releases" R ON R."Release_Id" = RD."Release_Id"
       JOIN "Applications" A ON A."Application_Id" = R."Application_Id"
       JOIN "Deployables" D ON D."Deployable_Id" = RD."Deployable_Id"
       LEFT JOIN "Releases" RR ON RR."Release_Id" = RD."Referenced_Release_Id"
       LEFT JOIN "Applications" RA ON RA."Application_Id" = RR."Application_Id";

CREATE FUNCTION "Releases_GetReleaseDeployables"("Application_Id" integer, "Release_Id" integer) RETURNS SETOF "ReleaseDeployables_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ReleaseDeployables_Extended" RD
     WHERE ($1 IS NULL OR RD."Application_Id" = $1) AND ($2 IS NULL OR RD."Release_Id" = $2)
$$;
