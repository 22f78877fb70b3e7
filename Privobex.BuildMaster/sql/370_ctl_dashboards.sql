-- The older dashboards' grid of applications by environment: for each application and environment, the
-- latest build execution there (its release, build, start and status).
CREATE VIEW "Applications_LatestDeployedReleases" AS
SELECT DISTINCT ON (BX."Application_Id", BX."Environment_Id")
       A."ApplicationGroup_Id", BX."Application_Id", BX."Application_Name", BX."Environment_Id", BX."Environment_Name",
       BX."Release_Id", BX."Release_Number", BX."Release_Name", BX."Build_Id", BX."Build_Number", BX."Execution_Id",
       BX."ExecutionStart_Date", BX."ExecutionStatus_Name"
  FROM "BuildExecutions_Extended" BX
       JOIN "Applications" A ON A."Application_Id" = BX."Application_Id"
 WHERE BX."Environment_Id" IS NOT NULL
 ORDER BY BX."Application_Id", BX."Environment_Id", BX."ExecutionStart_Date" DESC, BX."Execution_Id" DESC;

-- Those of one application or of one application group (null: all).
CREATE FUNCTION "Dashboards_GetApplications"("Application_Id" integer, "ApplicationGroup_Id" integer)
RETURNS SETOF "Applications_LatestDeployedReleases"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Applications_LatestDeployedReleases" L
     WHERE ($1 IS NULL OR L."Application_Id" = $1) AND ($2 IS NULL OR L."ApplicationGroup_Id" = $2)
     ORDER BY L."Application_Id", L."Environment_Id"
$$;
