-- The deployable pages (255_deployables.sql, 262_release_deployables_edit.sql): a deployable purged with
-- the variables scoped to it (imports, dependencies and release entries go with its row), another
-- application's deployable imported or its import removed, a deployable's dependencies replaced, and a
-- deployable added to a release given by its number.

CREATE PROCEDURE "Applications_PurgeDeployableData"("Deployable_Id" integer)
LANGUAGE sql AS $$
    DELETE FROM "Variables" V WHERE V."Deployable_Id" = $1;
    DELETE FROM "Deployables" D WHERE D."Deployable_Id" = $1;
$$;

CREATE PROCEDURE "Applications_AddImportedDeployable"("Deployable_Id" integer, "Application_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "DeployableImports" ("Application_Id", "Deployable_Id") VALUES ($2, $1) ON CONFLICT DO NOTHING
$$;

CREATE PROCEDURE "Applications_DeleteImportedDeployable"("Deployable_Id" integer, "Application_Id" integer)
LANGUAGE sql AS $$
    DELETE FROM "DeployableImports" I WHERE I."Deployable_Id" = $1 AND I."Application_Id" = $2
$$;

-- The ids the deployable depends on, comma-separated (an empty list removes them all).
CREATE PROCEDURE "Applications_SetDeployableDependencies"("Deployable_Id" integer, "DependsOn_Deployable_Ids_Csv" varchar)
LANGUAGE sql AS $$
    DELETE FROM "DeployableDependencies" DD WHERE DD."Deployable_Id" = $1;
    INSERT INTO "DeployableDependencies" ("Deployable_Id", "DependsOn_Deployable_Id")
    SELECT DISTINCT $1, trim(X)::integer FROM unnest(string_to_array(COALESCE($2, ''), ',')) AS X WHERE trim(X) <> '';
$$;

CREATE PROCEDURE "Releases_CreateOrUpdateReleaseDeployable"("Application_Id" integer, "Release_Number" varchar, "Deployable_Id" integer,
    "Referenced_Application_Id" integer, "Referenced_Release_Number" varchar)
LANGUAGE plpgsql AS $$
DECLARE
    release_id integer := (SELECT R."Release_Id" FROM "Releases" R WHERE R."Application_Id" = $1 AND R."Release_Number" = $2);
BEGIN
    CALL "Releases_AddReleaseDeployable"(release_id, $3, $4, $5);
END $$;
