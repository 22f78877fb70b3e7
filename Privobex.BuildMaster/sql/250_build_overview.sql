-- What the build overview reads beside Builds_GetBuildOverview: the results of the build's test groups,
-- and the reports its executions published.

CREATE FUNCTION "BuildTestResults_GetTestGroupResultsForBuild"("Build_Id" integer)
RETURNS TABLE ("Execution_Id" integer, "Group_Name" varchar, "Total_Tests" integer, "Passed_Tests" integer)
LANGUAGE sql STABLE AS $$
    SELECT T."Execution_Id", T."Group_Name", count(*)::integer, count(*) FILTER (WHERE T."TestStatus_Code" = 'P')::integer
      FROM "BuildTestResults" T JOIN "Executions" X ON X."Execution_Id" = T."Execution_Id"
     WHERE X."Build_Id" = $1
     GROUP BY T."Execution_Id", T."Group_Name"
     ORDER BY T."Execution_Id" DESC, T."Group_Name"
$$;

CREATE TABLE "BuildOutputs" (
    "Execution_Id" integer NOT NULL REFERENCES "Executions" ON DELETE CASCADE,
    "Output_Sequence" integer NOT NULL,
    "Output_Name" varchar NOT NULL,
    "OutputType_Code" char(1),
    "Output_Bytes" bytea,
    PRIMARY KEY ("Execution_Id", "Output_Sequence")
);

CREATE FUNCTION "BuildOutputs_GetOutputsForBuild"("Build_Id" integer) RETURNS SETOF "BuildOutputs"
LANGUAGE sql STABLE AS $$
    SELECT O.* FROM "BuildOutputs" O JOIN "Executions" X ON X."Execution_Id" = O."Execution_Id"
     WHERE X."Build_Id" = $1
     ORDER BY O."Execution_Id", O."Output_Sequence"
$$;
