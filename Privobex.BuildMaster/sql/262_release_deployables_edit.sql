-- The release pages' deployables (255_deployables.sql, 260_release_deployables.sql): the dependencies
-- between deployables, which the release deployables picker follows when one of them changes, and the
-- replacement of a release's deployables with those the picker posts.

CREATE TABLE "DeployableDependencies" (
    "Deployable_Id" integer NOT NULL REFERENCES "Deployables" ON DELETE CASCADE,
    "DependsOn_Deployable_Id" integer NOT NULL REFERENCES "Deployables" ON DELETE CASCADE,
    PRIMARY KEY ("Deployable_Id", "DependsOn_Deployable_Id")
);

CREATE FUNCTION "Applications_GetDeployableDependencies"("Application_Id" integer, "Deployable_Id" integer) RETURNS SETOF "DeployableDependencies"
LANGUAGE sql STABLE AS $$
    SELECT DD.* FROM "DeployableDependencies" DD
      JOIN "Deployables" D ON D."Deployable_Id" = DD."Deployable_Id"
     WHERE ($1 IS NULL OR D."Application_Id" = $1) AND ($2 IS NULL OR DD."Deployable_Id" = $2)
$$;

CREATE PROCEDURE "Releases_DeleteReleaseDeployables"("Release_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ReleaseDeployables" RD WHERE RD."Release_Id" = $1 $$;

-- Included when no release number is referenced; else a reference to that release of the given
-- application (the deployable's own when none is given).
CREATE PROCEDURE "Releases_AddReleaseDeployable"("Release_Id" integer, "Deployable_Id" integer, "Referenced_Application_Id" integer, "Referenced_Release_Number" varchar)
LANGUAGE sql AS $$
    INSERT INTO "ReleaseDeployables" ("Release_Id", "Deployable_Id", "InclusionType_Code", "Referenced_Release_Id")
    VALUES ($1, $2, CASE WHEN $4 IS NULL THEN 'I' ELSE 'R' END,
            (SELECT R."Release_Id" FROM "Releases" R
              WHERE R."Release_Number" = $4
                AND R."Application_Id" = COALESCE($3, (SELECT D."Application_Id" FROM "Deployables" D WHERE D."Deployable_Id" = $2))))
    ON CONFLICT ("Release_Id", "Deployable_Id") DO UPDATE
        SET "InclusionType_Code" = EXCLUDED."InclusionType_Code", "Referenced_Release_Id" = EXCLUDED."Referenced_Release_Id"
$$;
