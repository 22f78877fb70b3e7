-- One report a build's execution published, with its content (the build report handler serves it).

CREATE FUNCTION "BuildOutputs_GetOutput"("Execution_Id" integer, "Output_Sequence" integer) RETURNS SETOF "BuildOutputs"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildOutputs" O WHERE O."Execution_Id" = $1 AND O."Output_Sequence" = $2
$$;
