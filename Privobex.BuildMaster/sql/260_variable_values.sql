-- The older lookup of variable values as text: for each name, the most specific scalar value
-- visible from the scope. Scopes, widest first: S system, E environment, R server role, V server,
-- G application group, A application (the variables Variables_GetVariablesAccessibleFromScope
-- gives), L release, B build, X execution. An execution (or a promotion, through its build) gives
-- the application, release and build it ran for. Deployables are not in this schema, so
-- Deployable_Id selects nothing.
CREATE FUNCTION "Variables_GetVariableValues"("Environment_Id" integer, "ServerRole_Id" integer, "Server_Id" integer,
    "ApplicationGroup_Id" integer, "Application_Id" integer, "Deployable_Id" integer, "Release_Number" varchar,
    "Build_Number" varchar, "Promotion_Id" integer, "Execution_Id" integer)
RETURNS TABLE ("Variable_Name" varchar, "Value_Text" text, "Sensitive_Indicator" boolean, "Scope_Code" char(1))
LANGUAGE sql STABLE AS $$
    WITH run AS (
        SELECT COALESCE(X."Build_Id", P."Build_Id") AS "Build_Id", X."Application_Id"
          FROM (SELECT 1) one
          LEFT JOIN "Executions" X ON X."Execution_Id" = $10
          LEFT JOIN "BuildPromotions" P ON P."Promotion_Id" = COALESCE(X."Promotion_Id", $9)
    ), build AS (
        SELECT B."Build_Id", B."Release_Id", B."Application_Id" FROM "Builds" B, run
         WHERE B."Build_Id" = run."Build_Id"
            OR (run."Build_Id" IS NULL AND B."Application_Id" = $5 AND B."Build_Number" = $8
                AND B."Release_Id" = (SELECT R."Release_Id" FROM "Releases" R WHERE R."Application_Id" = $5 AND R."Release_Number" = $7))
    ), release AS (
        SELECT R."Release_Id" FROM "Releases" R
         WHERE R."Release_Id" = (SELECT "Release_Id" FROM build)
            OR (NOT EXISTS (SELECT 1 FROM build) AND R."Application_Id" = $5 AND R."Release_Number" = $7)
    ), app AS (
        SELECT COALESCE((SELECT "Application_Id" FROM build), (SELECT "Application_Id" FROM run), $5) AS "Application_Id"
    ), scoped AS (
        SELECT V."Variable_Name", V."Variable_Value", V."Sensitive_Indicator",
               CASE WHEN V."Application_Id" IS NOT NULL THEN 'A' WHEN V."ApplicationGroup_Id" IS NOT NULL THEN 'G' WHEN V."Server_Id" IS NOT NULL THEN 'V'
                    WHEN V."ServerRole_Id" IS NOT NULL THEN 'R' WHEN V."Environment_Id" IS NOT NULL THEN 'E' ELSE 'S' END AS "Scope_Code"
          FROM app, "Variables_GetVariablesAccessibleFromScope"($1, $2, $3, $4, app."Application_Id", NULL, FALSE, TRUE) V
         WHERE V."ValueType_Code" = 'S'
        UNION ALL
        SELECT V."Variable_Name", V."Variable_Value", V."Sensitive_Indicator", 'L' FROM "ReleaseVariables" V
         WHERE V."Release_Id" = (SELECT "Release_Id" FROM release) AND V."ValueType_Code" = 'S'
        UNION ALL
        SELECT V."Variable_Name", V."Variable_Value", V."Sensitive_Indicator", 'B' FROM "BuildVariables" V
         WHERE V."Build_Id" = (SELECT "Build_Id" FROM build) AND V."ValueType_Code" = 'S'
        UNION ALL
        SELECT V."Variable_Name", V."Variable_Value", V."Sensitive_Indicator", 'X' FROM "ExecutionVariables" V
         WHERE V."Execution_Id" = $10 AND V."ValueType_Code" = 'S'
    )
    SELECT DISTINCT ON (lower(S."Variable_Name")) S."Variable_Name", convert_from(COALESCE(S."Variable_Value", ''::bytea), 'UTF8'), S."Sensitive_Indicator", S."Scope_Code"::char(1)
      FROM scoped S
     ORDER BY lower(S."Variable_Name"), array_position(ARRAY['S','E','R','V','G','A','L','B','X'], S."Scope_Code") DESC
$$;
