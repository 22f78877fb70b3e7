-- Configuration profiles of extension configurers: the configurer they belong to ("Type.FullName,Assembly"),
-- the profile's name and its persisted configuration (XML); one profile of a configurer may be its default.

CREATE TABLE "ExtensionConfigurations" (
    "ExtensionConfiguration_Id" serial PRIMARY KEY,
    "ExtensionConfigurer_Name" varchar NOT NULL,
    "Profile_Name" varchar NOT NULL,
    "Extension_Configuration" text NOT NULL,
    "Default_Indicator" boolean NOT NULL DEFAULT FALSE,
    UNIQUE ("ExtensionConfigurer_Name", "Profile_Name")
);

-- A configurer's profiles (only the named one when a profile name is given), the default first.
CREATE FUNCTION "ExtensionConfiguration_GetConfiguration"("ExtensionConfigurer_Name" varchar, "Profile_Name" varchar)
RETURNS SETOF "ExtensionConfigurations"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ExtensionConfigurations" C
     WHERE C."ExtensionConfigurer_Name" = $1 AND ($2 IS NULL OR C."Profile_Name" = $2)
     ORDER BY C."Default_Indicator" DESC, C."ExtensionConfiguration_Id"
$$;
