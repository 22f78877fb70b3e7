-- The older configuration file page's reactivation of an inactive file.

CREATE PROCEDURE "ConfigurationFiles_ReactivateConfigurationFile"("ConfigurationFile_Id" integer)
LANGUAGE sql AS $$
    UPDATE "ConfigurationFiles" F SET "Active_Indicator" = TRUE, "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
     WHERE F."ConfigurationFile_Id" = $1
$$;
