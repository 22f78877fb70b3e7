-- Variable declarations: the variables an application asks for at a scope (build, release, ...),
-- with their editor configuration and default value; the server pickers offer them as "$name".

CREATE TABLE "VariableDeclarations" (
    "VariableDeclaration_Id" serial PRIMARY KEY,
    "Variable_Name" varchar NOT NULL,
    "Scope_Code" char(1) NOT NULL,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Scoped_Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "Scoped_PipelineStage_Name" varchar,
    "Variable_Configuration" text,
    "DefaultValue_Text" text,
    "Required_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE FUNCTION "Variables_GetVariableDeclarations"("Scope_Code" char, "Application_Id" integer, "Environment_Id" integer, "PipelineStage_Name" varchar)
RETURNS SETOF "VariableDeclarations"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "VariableDeclarations" D
     WHERE ($1 IS NULL OR D."Scope_Code" = $1)
       AND ($2 IS NULL OR D."Application_Id" = $2)
       AND ($3 IS NULL OR D."Scoped_Environment_Id" = $3)
       AND ($4 IS NULL OR D."Scoped_PipelineStage_Name" = $4)
     ORDER BY D."Variable_Name"
$$;
