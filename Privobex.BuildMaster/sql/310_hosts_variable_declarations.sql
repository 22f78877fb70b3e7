-- Variable declarations as their editor saves them, and the pipeline stage names builds have been promoted to.

ALTER TABLE "VariableDeclarations" ADD COLUMN "Sensitive_Indicator" boolean NOT NULL DEFAULT FALSE;

-- Creates the declaration when no id is given, else updates the one with the id (a null name, scope or
-- application keeps the stored one); returns its id.
CREATE FUNCTION "Variables_CreateOrUpdateVariableDeclaration"(INOUT "VariableDeclaration_Id" integer, "Variable_Name" varchar, "Scope_Code" char,
    "Application_Id" integer, "Scoped_PipelineStage_Name" varchar, "Scoped_Environment_Id" integer, "Required_Indicator" boolean,
    "Variable_Configuration" text, "DefaultValue_Text" text, "Sensitive_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "VariableDeclarations" ("Variable_Name", "Scope_Code", "Application_Id", "Scoped_PipelineStage_Name", "Scoped_Environment_Id",
               "Required_Indicator", "Variable_Configuration", "DefaultValue_Text", "Sensitive_Indicator")
        VALUES ($2, $3, $4, $5, $6, COALESCE($7, FALSE), $8, $9, COALESCE($10, FALSE))
        RETURNING "VariableDeclaration_Id" INTO "VariableDeclaration_Id";
    ELSE
        UPDATE "VariableDeclarations" D SET "Variable_Name" = COALESCE($2, D."Variable_Name"), "Scope_Code" = COALESCE($3, D."Scope_Code"),
               "Application_Id" = COALESCE($4, D."Application_Id"), "Scoped_PipelineStage_Name" = $5, "Scoped_Environment_Id" = $6,
               "Required_Indicator" = COALESCE($7, D."Required_Indicator"), "Variable_Configuration" = $8, "DefaultValue_Text" = $9,
               "Sensitive_Indicator" = COALESCE($10, D."Sensitive_Indicator")
         WHERE D."VariableDeclaration_Id" = $1;
    END IF;
END $$;

-- The names of the pipeline stages builds have been promoted to, by name.
CREATE FUNCTION "BuildExecutions_GetPipelineStageNames"()
RETURNS TABLE ("PipelineStage_Name" varchar)
LANGUAGE sql STABLE AS $$
    SELECT DISTINCT BP."PipelineStage_Name" FROM "BuildPromotions" BP WHERE BP."PipelineStage_Name" IS NOT NULL ORDER BY 1
$$;
