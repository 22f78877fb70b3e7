-- The older pipelines' configuration (persisted-object XML) saved back, as the older pipeline pages
-- change a pipeline addressed by its id.

CREATE PROCEDURE "Pipelines_UpdatePipelineConfiguration"("Pipeline_Id" integer, "Pipeline_Configuration" xml)
LANGUAGE sql AS $$
    UPDATE "Pipelines" P SET "Pipeline_Configuration" = $2, "ModifiedOn_Date" = now() WHERE P."Pipeline_Id" = $1
$$;
