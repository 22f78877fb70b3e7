-- The promotion requirement editor of the workflow pages: an extension-based requirement is kept as
-- persisted-object XML, either in a step's ordered requirements (by sequence) or among the requirements
-- by id, where its type name tells it from the user and group approvals.

ALTER TABLE "BuildPromotionRequirements" ADD COLUMN "Requirement_Configuration" text;

CREATE OR REPLACE VIEW "BuildPromotionRequirements_Extended" AS
SELECT R.* FROM "BuildPromotionRequirements" R;

-- Creates a requirement of the step (no sequence: last) or updates the one at the sequence.
CREATE PROCEDURE "PromotionRequirements_CreateOrUpdatePromotionRequirement"("Workflow_Id" integer, "Environment_Id" integer,
    "PromotionRequirement_Sequence" integer, "PromotionRequirement_Name" varchar, "PromotionRequirement_Description" text,
    "PromotionRequirement_Configuration" text)
LANGUAGE sql AS $$
    INSERT INTO "PromotionRequirements" ("Workflow_Id", "Environment_Id", "PromotionRequirement_Sequence", "PromotionRequirement_Name",
        "PromotionRequirement_Description", "PromotionRequirement_Configuration")
    SELECT $1, $2, COALESCE($3, (SELECT COALESCE(MAX(P."PromotionRequirement_Sequence"), 0) + 1 FROM "PromotionRequirements" P
                                  WHERE P."Workflow_Id" = $1 AND P."Environment_Id" = $2)), $4, $5, $6
    ON CONFLICT ("Workflow_Id", "Environment_Id", "PromotionRequirement_Sequence") DO UPDATE
        SET "PromotionRequirement_Name" = EXCLUDED."PromotionRequirement_Name",
            "PromotionRequirement_Description" = EXCLUDED."PromotionRequirement_Description",
            "PromotionRequirement_Configuration" = EXCLUDED."PromotionRequirement_Configuration"
$$;

-- Creates an extension-based requirement of an environment, of a workflow or of none (no id), or updates one.
CREATE FUNCTION "Promotions_CreateOrUpdateExtensionRequirement"("Environment_Id" integer, "Workflow_Id" integer,
    "Requirement_Description" text, "RequirementType_Name" varchar, "Requirement_Configuration" text, INOUT "Requirement_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $6 IS NULL THEN
        INSERT INTO "BuildPromotionRequirements" ("Workflow_Id", "Environment_Id", "RequirementType_Code", "Requirement_Description",
            "Requirement_Configuration")
        VALUES ($2, $1, $4, $3, $5)
        RETURNING "BuildPromotionRequirements"."Requirement_Id" INTO "Requirement_Id";
    ELSE
        UPDATE "BuildPromotionRequirements" R
           SET "Requirement_Description" = $3, "Requirement_Configuration" = $5
         WHERE R."Requirement_Id" = $6;
    END IF;
END
$$;

-- The older workflow step page shows the steps before and after the step.
CREATE OR REPLACE VIEW "WorkflowSteps_Extended" AS
SELECT S.*, W."Workflow_Name", E."Environment_Name", DP."DeploymentPlan_Name",
       N."Environment_Id" AS "Next_Environment_Id",
       N."Step_Sequence" AS "Next_Step_Sequence", N."Environment_Name" AS "Next_Environment_Name",
       P."Environment_Id" AS "Previous_Environment_Id", P."Step_Sequence" AS "Previous_Step_Sequence",
       P."Environment_Name" AS "Previous_Environment_Name"
  FROM "WorkflowSteps" S
  JOIN "Workflows" W ON W."Workflow_Id" = S."Workflow_Id"
  JOIN "Environments" E ON E."Environment_Id" = S."Environment_Id"
  LEFT JOIN "DeploymentPlans" DP ON DP."DeploymentPlan_Id" = S."DeploymentPlan_Id"
  LEFT JOIN LATERAL (SELECT O."Environment_Id", O."Step_Sequence", OE."Environment_Name"
                       FROM "WorkflowSteps" O JOIN "Environments" OE ON OE."Environment_Id" = O."Environment_Id"
                      WHERE O."Workflow_Id" = S."Workflow_Id" AND O."Step_Sequence" > S."Step_Sequence"
                      ORDER BY O."Step_Sequence" LIMIT 1) N ON TRUE
  LEFT JOIN LATERAL (SELECT O."Environment_Id", O."Step_Sequence", OE."Environment_Name"
                       FROM "WorkflowSteps" O JOIN "Environments" OE ON OE."Environment_Id" = O."Environment_Id"
                      WHERE O."Workflow_Id" = S."Workflow_Id" AND O."Step_Sequence" < S."Step_Sequence"
                      ORDER BY O."Step_Sequence" DESC LIMIT 1) P ON TRUE;
