-- A configuration profile saved from its editor: created when no id is given, else rewritten; a profile
-- set as default takes the default from the configurer's other profiles.
CREATE FUNCTION "ExtensionConfiguration_SaveConfiguration"(INOUT "ExtensionConfiguration_Id" integer, "ExtensionConfigurer_Name" varchar,
    "Profile_Name" varchar, "Extension_Configuration" text, "Default_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "ExtensionConfigurations" ("ExtensionConfigurer_Name", "Profile_Name", "Extension_Configuration", "Default_Indicator")
        VALUES ($2, $3, $4, COALESCE($5, FALSE)) RETURNING "ExtensionConfiguration_Id" INTO "ExtensionConfiguration_Id";
    ELSE
        UPDATE "ExtensionConfigurations" C SET "ExtensionConfigurer_Name" = $2, "Profile_Name" = $3, "Extension_Configuration" = $4,
               "Default_Indicator" = COALESCE($5, FALSE)
         WHERE C."ExtensionConfiguration_Id" = $1;
    END IF;
    IF COALESCE($5, FALSE) THEN
        UPDATE "ExtensionConfigurations" C SET "Default_Indicator" = FALSE
         WHERE C."ExtensionConfigurer_Name" = $2 AND C."ExtensionConfiguration_Id" <> $1;
    END IF;
END $$;
