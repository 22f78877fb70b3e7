-- The older pipelines stored in the Pipelines table (persisted-object XML), as the older build
-- schedule pages list and read them.

CREATE FUNCTION "Pipelines_GetPipelines"() RETURNS SETOF "Pipelines"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Pipelines" P ORDER BY P."Pipeline_Name"
$$;

CREATE FUNCTION "Pipelines_GetPipeline"("Pipeline_Id" integer) RETURNS SETOF "Pipelines"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Pipelines" P WHERE P."Pipeline_Id" = $1
$$;
