-- The older pipelines (persisted-object XML) created under an application, as the page that creates
-- an auto-deploying extension application adds its pipeline.

CREATE FUNCTION "Pipelines_CreatePipeline"("Pipeline_Name" varchar, "Application_Id" integer, "Pipeline_Configuration" xml,
    INOUT "Pipeline_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Pipelines" ("Pipeline_Name", "Application_Id", "Pipeline_Configuration", "ModifiedBy_User_Name")
    VALUES ($1, $2, $3, "Session_GetUserName"())
    RETURNING "Pipeline_Id"
$$;
