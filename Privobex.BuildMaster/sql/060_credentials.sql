-- Credentials and secure resources (the encrypted parts live in Configuration_Xml, as the
-- program writes it), and the branches last seen in a remote repository resource.

CREATE TABLE "Credentials" (
    "Credential_Id" serial PRIMARY KEY,
    "Credential_Name" varchar NOT NULL,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "LegacyResourceCredentialType_Name" varchar,
    "Configuration_Xml" xml,
    "AllowFunctionAccess_Indicator" boolean NOT NULL DEFAULT FALSE
);
CREATE UNIQUE INDEX "Credentials_Name" ON "Credentials" ("Credential_Name", COALESCE("Application_Id", 0), COALESCE("Environment_Id", 0));

CREATE TABLE "SecureResources" (
    "SecureResource_Id" serial PRIMARY KEY,
    "SecureResource_Name" varchar NOT NULL,
    "SecureResource_Description" text,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "ResourceType_Code" char(1),
    "Configuration_Xml" xml,
    "Credential_Name" varchar
);
CREATE UNIQUE INDEX "SecureResources_Name" ON "SecureResources" ("SecureResource_Name", COALESCE("Application_Id", 0));

CREATE TABLE "RemoteRepositories" (
    "SecureResource_Id" integer PRIMARY KEY REFERENCES "SecureResources" ON DELETE CASCADE,
    "LastUpdated_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "RemoteRepositoryBranches" (
    "SecureResource_Id" integer NOT NULL REFERENCES "RemoteRepositories" ON DELETE CASCADE,
    "GitBranch_Name" varchar NOT NULL,
    "GitCommit_Hash" varchar,
    "OpenPullRequest_Indicator" boolean NOT NULL DEFAULT FALSE,
    PRIMARY KEY ("SecureResource_Id", "GitBranch_Name")
);

-- CredentialType_Name: the legacy type name, else the script alias of the type in Configuration_Xml (its root
-- element's name without the namespace and the "Credentials" suffix).
CREATE VIEW "Credentials_Extended" AS
SELECT C.*, COALESCE(C."LegacyResourceCredentialType_Name",
           regexp_replace((xpath('local-name(/*)', C."Configuration_Xml"))[1]::text, '^.*\.|Credentials$', '', 'g')) AS "CredentialType_Name",
       A."Application_Name", E."Environment_Name"
  FROM "Credentials" C
       LEFT JOIN "Applications" A ON A."Application_Id" = C."Application_Id"
       LEFT JOIN "Environments" E ON E."Environment_Id" = C."Environment_Id";

CREATE FUNCTION "Credentials_CreateOrUpdateCredential"("Credential_Name" varchar, "Environment_Id" integer, "Application_Id" integer,
    "LegacyResourceCredentialType_Name" varchar, "Configuration_Xml" xml, "AllowFunctionAccess_Indicator" boolean, INOUT "Credential_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $7 IS NULL THEN
        INSERT INTO "Credentials" ("Credential_Name", "Environment_Id", "Application_Id", "LegacyResourceCredentialType_Name", "Configuration_Xml",
            "AllowFunctionAccess_Indicator")
        VALUES ($1, $2, $3, $4, $5, COALESCE($6, FALSE))
        RETURNING "Credential_Id" INTO "Credential_Id";
    ELSE
        UPDATE "Credentials" C SET "Credential_Name" = $1, "Environment_Id" = $2, "Application_Id" = $3,
               "LegacyResourceCredentialType_Name" = COALESCE($4, C."LegacyResourceCredentialType_Name"), "Configuration_Xml" = $5,
               "AllowFunctionAccess_Indicator" = COALESCE($6, C."AllowFunctionAccess_Indicator")
         WHERE C."Credential_Id" = $7;
    END IF;
END $$;

CREATE PROCEDURE "Credentials_DeleteCredential"("Credential_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Credentials" C WHERE C."Credential_Id" = $1 $$;

CREATE FUNCTION "Credentials_GetCredential"("Credential_Id" integer) RETURNS SETOF "Credentials_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Credentials_Extended" C WHERE C."Credential_Id" = $1 $$;

-- The credential of that name nearest the scope: application and environment match or are unset,
-- the most specific first.
CREATE FUNCTION "Credentials_GetCredentialByName"("Credential_Name" varchar, "Application_Id" integer, "Environment_Id" integer) RETURNS SETOF "Credentials_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Credentials_Extended" C
     WHERE C."Credential_Name" = $1
       AND (C."Application_Id" IS NULL OR C."Application_Id" = $2)
       AND (C."Environment_Id" IS NULL OR C."Environment_Id" = $3)
     ORDER BY (C."Application_Id" IS NULL), (C."Environment_Id" IS NULL)
     LIMIT 1
$$;

CREATE FUNCTION "Credentials_GetCredentials"() RETURNS SETOF "Credentials_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Credentials_Extended" ORDER BY "Credential_Name", "Credential_Id" $$;

CREATE FUNCTION "SecureResources_CreateOrUpdateSecureResource"("SecureResource_Name" varchar, "SecureResource_Description" text, "Application_Id" integer,
    "ResourceType_Code" char, "Configuration_Xml" xml, "Credential_Name" varchar, INOUT "SecureResource_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $7 IS NULL THEN
        INSERT INTO "SecureResources" ("SecureResource_Name", "SecureResource_Description", "Application_Id", "ResourceType_Code", "Configuration_Xml", "Credential_Name")
        VALUES ($1, $2, $3, COALESCE($4, 'G'), $5, $6)
        RETURNING "SecureResource_Id" INTO "SecureResource_Id";
    ELSE
        UPDATE "SecureResources" R SET "SecureResource_Name" = $1, "SecureResource_Description" = $2, "Application_Id" = $3,
               "ResourceType_Code" = COALESCE($4, R."ResourceType_Code"), "Configuration_Xml" = $5, "Credential_Name" = $6
         WHERE R."SecureResource_Id" = $7;
    END IF;
END $$;

CREATE PROCEDURE "SecureResources_DeleteSecureResource"("SecureResource_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "SecureResources" R WHERE R."SecureResource_Id" = $1 $$;

CREATE FUNCTION "SecureResources_GetSecureResource"("SecureResource_Id" integer) RETURNS SETOF "SecureResources"
LANGUAGE sql STABLE AS $$ SELECT * FROM "SecureResources" R WHERE R."SecureResource_Id" = $1 $$;

CREATE FUNCTION "SecureResources_GetSecureResourceByName"("SecureResource_Name" varchar, "Application_Id" integer, "ResourceType_Code" char)
RETURNS SETOF "SecureResources"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "SecureResources" R
     WHERE R."SecureResource_Name" = $1 AND (R."Application_Id" IS NULL OR R."Application_Id" = $2) AND ($3 IS NULL OR R."ResourceType_Code" = $3)
     ORDER BY (R."Application_Id" IS NULL)
     LIMIT 1
$$;

CREATE FUNCTION "SecureResources_GetSecureResources"("Application_Id" integer) RETURNS SETOF "SecureResources"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "SecureResources" R WHERE $1 IS NULL OR R."Application_Id" IS NULL OR R."Application_Id" = $1 ORDER BY R."SecureResource_Name"
$$;

-- RemoteRepositoryBranchData_Table: [{"GitBranch_Name", "GitCommit_Hash", "OpenPullRequest_Indicator"}]; it replaces the branches.
CREATE PROCEDURE "RemoteRepositories_UpdateRemoteRepository"("SecureResource_Id" integer, "RemoteRepositoryBranchData_Table" jsonb)
LANGUAGE sql AS $$
    INSERT INTO "RemoteRepositories" ("SecureResource_Id") VALUES ($1)
    ON CONFLICT ("SecureResource_Id") DO UPDATE SET "LastUpdated_Date" = now();
    DELETE FROM "RemoteRepositoryBranches" B WHERE B."SecureResource_Id" = $1;
    INSERT INTO "RemoteRepositoryBranches" ("SecureResource_Id", "GitBranch_Name", "GitCommit_Hash", "OpenPullRequest_Indicator")
    SELECT $1, b->>'GitBranch_Name', b->>'GitCommit_Hash', COALESCE(b->>'OpenPullRequest_Indicator', 'N') IN ('Y', 'true')
      FROM jsonb_array_elements(COALESCE($2, '[]'::jsonb)) b;
$$;
