-- The older change history page lists the versions of an application's configuration files with
-- whether each file is active, through the older call below.
CREATE OR REPLACE VIEW "ConfigurationFileVersions_Extended" AS
SELECT V.*, CFI."Environment_Id", CFI."Template_Instance_Name", CF."FilePath_Text", CF."Application_Id", A."ApplicationGroup_Id",
       CF."Active_Indicator" AS "ConfigurationFile_Active_Indicator"
  FROM "ConfigurationFileVersions" V
       JOIN "ConfigurationFileInstances" CFI ON CFI."ConfigurationFile_Id" = V."ConfigurationFile_Id" AND CFI."Instance_Name" = V."Instance_Name"
       JOIN "ConfigurationFiles" CF ON CF."ConfigurationFile_Id" = V."ConfigurationFile_Id"
       JOIN "Applications" A ON A."Application_Id" = CF."Application_Id";

-- The older form: the versions of one file, or of every file of the application when the file is
-- null, narrowed to an instance, to the version a release uses and to an environment when those
-- are given; newest first, at most Version_Count (all when null).
CREATE FUNCTION "ConfigurationFiles_GetConfigurationFileVersions"("ConfigurationFile_Id" integer, "Application_Id" integer,
    "Instance_Name" varchar, "Release_Number" varchar, "Environment_Id" integer, "Version_Count" integer)
RETURNS SETOF "ConfigurationFileVersions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT V.* FROM "ConfigurationFileVersions_Extended" V
     WHERE ($1 IS NULL OR V."ConfigurationFile_Id" = $1) AND ($2 IS NULL OR V."Application_Id" = $2)
       AND ($3 IS NULL OR V."Instance_Name" = $3) AND ($5 IS NULL OR V."Environment_Id" = $5)
       AND ($4 IS NULL OR EXISTS (SELECT 1 FROM "ReleaseConfigurationFiles" RCF JOIN "Releases" R ON R."Release_Id" = RCF."Release_Id"
                                    WHERE R."Application_Id" = V."Application_Id" AND R."Release_Number" = $4
                                      AND RCF."ConfigurationFile_Id" = V."ConfigurationFile_Id" AND RCF."Version_Number" = V."Version_Number"))
     ORDER BY V."CreatedOn_Date" DESC, V."Version_Number" DESC, V."Instance_Name"
     LIMIT $6
$$;
