-- The older deployment history page reads, beside each deployment, whether its file is active and
-- the environment and release of the execution that deployed it.
CREATE OR REPLACE VIEW "ConfigurationFileDeployments_Extended" AS
SELECT D.*, CF."Application_Id", CF."ConfigurationFile_Name", CF."FilePath_Text", S."Server_Name",
       X."Environment_Name", X."Build_Number", X."Release_Name",
       CF."Active_Indicator" AS "ConfigurationFile_Active_Indicator", X."Environment_Id", X."Release_Number"
  FROM "ConfigurationFileDeployments" D
       JOIN "ConfigurationFiles" CF ON CF."ConfigurationFile_Id" = D."ConfigurationFile_Id"
       LEFT JOIN "Servers" S ON S."Server_Id" = D."Server_Id"
       LEFT JOIN "Executions_Extended" X ON X."Execution_Id" = D."Execution_Id";
