-- Container sources (a registry URL and the credentials to reach it), as the container source pages keep them.

CREATE TABLE "ContainerSources" (
    "ContainerSource_Id" serial PRIMARY KEY,
    "ContainerSource_Name" varchar(50) NOT NULL UNIQUE,
    "Registry_Url" varchar(255) NOT NULL,
    "Credential_Name" varchar(255)
);

CREATE FUNCTION "ContainerSources_GetContainerSources"() RETURNS SETOF "ContainerSources"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ContainerSources" S ORDER BY S."ContainerSource_Name" $$;

-- The source with the id, or else with the name.
CREATE FUNCTION "ContainerSources_GetContainerSource"("ContainerSource_Id" integer, "ContainerSource_Name" varchar) RETURNS SETOF "ContainerSources"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ContainerSources" S
     WHERE S."ContainerSource_Id" = $1 OR ($1 IS NULL AND S."ContainerSource_Name" = $2)
$$;

-- A null id creates the source; an empty credential name is stored as none (anonymous).
CREATE FUNCTION "ContainerSources_CreateOrUpdateContainerSource"("Registry_Url" varchar, "ContainerSource_Name" varchar, "Credential_Name" varchar,
    INOUT "ContainerSource_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $4 IS NULL THEN
        INSERT INTO "ContainerSources" ("Registry_Url", "ContainerSource_Name", "Credential_Name")
        VALUES ($1, $2, NULLIF($3, ''))
        RETURNING "ContainerSource_Id" INTO "ContainerSource_Id";
    ELSE
        UPDATE "ContainerSources" S SET "Registry_Url" = $1, "ContainerSource_Name" = $2, "Credential_Name" = NULLIF($3, '')
         WHERE S."ContainerSource_Id" = $4;
    END IF;
END $$;

CREATE PROCEDURE "ContainerSources_DeleteContainerSource"("ContainerSource_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ContainerSources" S WHERE S."ContainerSource_Id" = $1 $$;
