-- Package sources of the older form (a feed URL, its type and the credentials it is read with), as
-- the package source administration pages list, edit and delete them.
-- PackageSourceType_Code: U universal, N NuGet (Domains.PackageSourceTypes).

CREATE TABLE "PackageSources" (
    "PackageSource_Id" serial PRIMARY KEY,
    "PackageSource_Name" varchar NOT NULL UNIQUE,
    "Feed_Url" varchar NOT NULL,
    "Credential_Name" varchar,
    "PackageSourceType_Code" char(1) NOT NULL DEFAULT 'U'
);

CREATE FUNCTION "PackageSources_GetPackageSources"() RETURNS SETOF "PackageSources"
LANGUAGE sql STABLE AS $$ SELECT * FROM "PackageSources" P ORDER BY P."PackageSource_Name" $$;

CREATE FUNCTION "PackageSources_GetPackageSource"("PackageSource_Id" integer) RETURNS SETOF "PackageSources"
LANGUAGE sql STABLE AS $$ SELECT * FROM "PackageSources" P WHERE P."PackageSource_Id" = $1 $$;

CREATE FUNCTION "PackageSources_CreateOrUpdatePackageSource"("Feed_Url" varchar, "PackageSource_Name" varchar,
    "Credential_Name" varchar, "PackageSourceType_Code" char, INOUT "PackageSource_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $5 IS NULL THEN
        INSERT INTO "PackageSources" ("Feed_Url", "PackageSource_Name", "Credential_Name", "PackageSourceType_Code")
        VALUES ($1, $2, NULLIF($3, ''), COALESCE($4, 'U')) RETURNING "PackageSource_Id" INTO "PackageSource_Id";
    ELSE
        UPDATE "PackageSources" P SET "Feed_Url" = $1, "PackageSource_Name" = $2, "Credential_Name" = NULLIF($3, ''),
               "PackageSourceType_Code" = COALESCE($4, P."PackageSourceType_Code")
         WHERE P."PackageSource_Id" = $5;
    END IF;
END $$;

CREATE PROCEDURE "PackageSources_DeletePackageSource"("PackageSource_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "PackageSources" P WHERE P."PackageSource_Id" = $1 $$;
