-- Providers of the older extensibility model (source control, issue tracking, database): each one a
-- persisted-object configuration, listed by type in the pickers and recreated by id.

CREATE TABLE "Providers" (
    "Provider_Id" serial PRIMARY KEY,
    "ProviderType_Code" char(1) NOT NULL,
    "ExecuteOn_Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    "Provider_Name" varchar NOT NULL UNIQUE,
    "Provider_Description" text,
    "Provider_Configuration" text NOT NULL,
    "Internal_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE FUNCTION "Providers_GetProviders"("ProviderType_Code" char) RETURNS SETOF "Providers"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Providers" P WHERE $1 IS NULL OR P."ProviderType_Code" = $1 ORDER BY P."Provider_Name" $$;

CREATE FUNCTION "Providers_GetProvider"("Provider_Id" integer) RETURNS SETOF "Providers"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Providers" P WHERE P."Provider_Id" = $1 $$;

CREATE FUNCTION "Providers_CreateOrUpdateProvider"(INOUT "Provider_Id" integer, "ProviderType_Code" char, "ExecuteOn_Server_Id" integer,
    "Provider_Name" varchar, "Provider_Description" text, "Provider_Configuration" text, "Internal_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "Providers" ("ProviderType_Code", "ExecuteOn_Server_Id", "Provider_Name", "Provider_Description", "Provider_Configuration", "Internal_Indicator")
        VALUES ($2, $3, $4, $5, $6, COALESCE($7, FALSE)) RETURNING "Provider_Id" INTO "Provider_Id";
    ELSE
        UPDATE "Providers" P SET "ProviderType_Code" = $2, "ExecuteOn_Server_Id" = $3, "Provider_Name" = $4, "Provider_Description" = $5,
               "Provider_Configuration" = $6, "Internal_Indicator" = COALESCE($7, P."Internal_Indicator")
         WHERE P."Provider_Id" = $1;
    END IF;
END $$;
