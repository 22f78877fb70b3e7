-- The older configuration file pages file each configuration file under a deployable of its
-- application.

ALTER TABLE "ConfigurationFiles" ADD COLUMN "Deployable_Id" integer REFERENCES "Deployables" ON DELETE SET NULL;

-- Creates a configuration file of the deployable's application, filed under the deployable.
CREATE FUNCTION "ConfigurationFiles_CreateDeployableConfigurationFile"("Deployable_Id" integer, "FilePath_Text" varchar, INOUT "ConfigurationFile_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "ConfigurationFiles" ("Application_Id", "Deployable_Id", "FilePath_Text", "CreatedBy_User_Name", "ModifiedBy_User_Name")
    SELECT D."Application_Id", D."Deployable_Id", $2, "Session_GetUserName"(), "Session_GetUserName"()
      FROM "Deployables" D
     WHERE D."Deployable_Id" = $1
    RETURNING "ConfigurationFile_Id"
$$;

-- The configuration files of an application filed under the deployable; inactive ones only when asked.
CREATE FUNCTION "ConfigurationFiles_GetDeployableConfigurationFiles"("Application_Id" integer, "Deployable_Id" integer,
    "IncludeInactive_Indicator" boolean) RETURNS SETOF "ConfigurationFiles"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ConfigurationFiles" CF
     WHERE CF."Application_Id" = $1 AND CF."Deployable_Id" = $2 AND (COALESCE($3, FALSE) OR CF."Active_Indicator")
     ORDER BY CF."FilePath_Text"
$$;
