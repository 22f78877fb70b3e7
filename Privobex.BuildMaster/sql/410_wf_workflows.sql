-- Workflows (the older application and global workflow pages): an ordered list of environments (steps) a
-- release's builds are promoted through, each step with its deployment plan, its approvals and its
-- requirements. A workflow belongs to one application or, made global, to none; a global workflow is used
-- by the applications it is assigned to.
CREATE TABLE "Workflows" (
    "Workflow_Id" serial PRIMARY KEY,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Workflow_Name" varchar NOT NULL,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "AutoIncrementRelease_Indicator" boolean NOT NULL DEFAULT FALSE,
    "AutoDeployRelease_Indicator" boolean NOT NULL DEFAULT FALSE,
    "AllowOutOfSequencePromotions_Indicator" boolean NOT NULL DEFAULT FALSE,
    "AutoCancelReleases_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Build_AutoPromote_Indicator" boolean NOT NULL DEFAULT FALSE,
    "AllowLocalChanges_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Global_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Color_Code" varchar,
    "Build_DeploymentPlan_Id" integer,
    "BuildImporterTemplate_Configuration" text
);

CREATE TABLE "ApplicationWorkflows" (
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Workflow_Id" integer NOT NULL REFERENCES "Workflows" ON DELETE CASCADE,
    PRIMARY KEY ("Application_Id", "Workflow_Id")
);

CREATE TABLE "WorkflowSteps" (
    "Workflow_Id" integer NOT NULL REFERENCES "Workflows" ON DELETE CASCADE,
    "Environment_Id" integer NOT NULL REFERENCES "Environments" ON DELETE CASCADE,
    "Step_Sequence" integer NOT NULL,
    "DeploymentPlan_Id" integer,
    "AutoPromote_Indicator" boolean NOT NULL DEFAULT FALSE,
    PRIMARY KEY ("Workflow_Id", "Environment_Id")
);

-- The sign-offs a promotion to a step needs: a user, or a number of a group's users (PrincipalType_Code
-- U or G); with OrGroup_Indicator, one of the approvals joined so suffices.
CREATE TABLE "WorkflowStepApprovals" (
    "Workflow_Id" integer NOT NULL,
    "Environment_Id" integer NOT NULL,
    "Approval_Sequence" integer NOT NULL,
    "Principal_Name" varchar NOT NULL,
    "PrincipalType_Code" char(1) NOT NULL DEFAULT 'U',
    "Approval_Description" text,
    "OrGroup_Indicator" boolean NOT NULL DEFAULT FALSE,
    "RequiredInGroup_Count" integer,
    PRIMARY KEY ("Workflow_Id", "Environment_Id", "Approval_Sequence"),
    FOREIGN KEY ("Workflow_Id", "Environment_Id") REFERENCES "WorkflowSteps" ON DELETE CASCADE
);

-- The newer pages' approval requirements of a step (a user or a group, by type name).
CREATE TABLE "BuildPromotionRequirements" (
    "Requirement_Id" serial PRIMARY KEY,
    "Workflow_Id" integer REFERENCES "Workflows" ON DELETE CASCADE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "Principal_Name" varchar,
    "RequiredInGroup_Count" integer,
    "RequirementType_Code" varchar,
    "Requirement_Description" text
);

CREATE VIEW "Workflows_Extended" AS
SELECT W.*, W."Application_Id" AS "Single_Application_Id", A."Application_Name" AS "Single_Application_Name",
       DP."DeploymentPlan_Name" AS "Build_DeploymentPlan_Name",
       EXISTS (SELECT 1 FROM "ApplicationWorkflows" AW WHERE AW."Workflow_Id" = W."Workflow_Id") AS "InUse_Indicator"
  FROM "Workflows" W
  LEFT JOIN "Applications" A ON A."Application_Id" = W."Application_Id"
  LEFT JOIN "DeploymentPlans" DP ON DP."DeploymentPlan_Id" = W."Build_DeploymentPlan_Id";

CREATE VIEW "WorkflowSteps_Extended" AS
SELECT S.*, W."Workflow_Name", E."Environment_Name", DP."DeploymentPlan_Name",
       (SELECT N."Environment_Id" FROM "WorkflowSteps" N
         WHERE N."Workflow_Id" = S."Workflow_Id" AND N."Step_Sequence" > S."Step_Sequence"
         ORDER BY N."Step_Sequence" LIMIT 1) AS "Next_Environment_Id"
  FROM "WorkflowSteps" S
  JOIN "Workflows" W ON W."Workflow_Id" = S."Workflow_Id"
  JOIN "Environments" E ON E."Environment_Id" = S."Environment_Id"
  LEFT JOIN "DeploymentPlans" DP ON DP."DeploymentPlan_Id" = S."DeploymentPlan_Id";

CREATE VIEW "BuildPromotionRequirements_Extended" AS
SELECT R.* FROM "BuildPromotionRequirements" R;

-- The workflows of an application (its own, and with IncludeGlobal_Indicator the global ones assigned to
-- it), or with no application every application's own; inactive ones only when asked.
CREATE FUNCTION "Workflows_GetWorkflows"("Application_Id" integer, "IncludeGlobal_Indicator" boolean,
    "IncludeInactive_Indicator" boolean) RETURNS SETOF "Workflows_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Workflows_Extended" W
     WHERE (COALESCE($3, FALSE) OR W."Active_Indicator")
       AND (($1 IS NULL AND NOT W."Global_Indicator")
         OR W."Application_Id" = $1
         OR (COALESCE($2, FALSE) AND W."Global_Indicator"
             AND EXISTS (SELECT 1 FROM "ApplicationWorkflows" AW WHERE AW."Workflow_Id" = W."Workflow_Id" AND AW."Application_Id" = $1)))
     ORDER BY W."Workflow_Name"
$$;

CREATE FUNCTION "Workflows_GetWorkflowStep"("Workflow_Id" integer, "Environment_Id" integer) RETURNS SETOF "WorkflowSteps_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "WorkflowSteps_Extended" WHERE "Workflow_Id" = $1 AND "Environment_Id" = $2
$$;

-- Creates a workflow (no id) or updates one; the application stays the one it was created with.
CREATE FUNCTION "Workflows_CreateOrUpdateWorkflow"(INOUT "Workflow_Id" integer, "Application_Id" integer, "Workflow_Name" varchar,
    "Active_Indicator" boolean, "AutoIncrementRelease_Indicator" boolean, "AutoDeployRelease_Indicator" boolean,
    "AllowOutOfSequencePromotions_Indicator" boolean, "AutoCancelReleases_Indicator" boolean, "Color_Code" varchar,
    "Build_AutoPromote_Indicator" boolean, "AllowLocalChanges_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "Workflows" ("Application_Id", "Workflow_Name", "Active_Indicator", "AutoIncrementRelease_Indicator",
            "AutoDeployRelease_Indicator", "AllowOutOfSequencePromotions_Indicator", "AutoCancelReleases_Indicator", "Color_Code",
            "Build_AutoPromote_Indicator", "AllowLocalChanges_Indicator")
        VALUES ($2, $3, COALESCE($4, TRUE), COALESCE($5, FALSE), COALESCE($6, FALSE), COALESCE($7, FALSE), COALESCE($8, FALSE), $9,
            COALESCE($10, FALSE), COALESCE($11, FALSE))
        RETURNING "Workflows"."Workflow_Id" INTO "Workflow_Id";
    ELSE
        UPDATE "Workflows" W
           SET "Workflow_Name" = COALESCE($3, W."Workflow_Name"), "Active_Indicator" = COALESCE($4, W."Active_Indicator"),
               "AutoIncrementRelease_Indicator" = COALESCE($5, W."AutoIncrementRelease_Indicator"),
               "AutoDeployRelease_Indicator" = COALESCE($6, W."AutoDeployRelease_Indicator"),
               "AllowOutOfSequencePromotions_Indicator" = COALESCE($7, W."AllowOutOfSequencePromotions_Indicator"),
               "AutoCancelReleases_Indicator" = COALESCE($8, W."AutoCancelReleases_Indicator"),
               "Color_Code" = COALESCE($9, W."Color_Code"),
               "Build_AutoPromote_Indicator" = COALESCE($10, W."Build_AutoPromote_Indicator"),
               "AllowLocalChanges_Indicator" = COALESCE($11, W."AllowLocalChanges_Indicator")
         WHERE W."Workflow_Id" = $1;
    END IF;
END
$$;

CREATE PROCEDURE "Workflows_DeleteWorkflow"("Workflow_Id" integer)
LANGUAGE sql AS $$
    DELETE FROM "Workflows" WHERE "Workflow_Id" = $1
$$;

-- An application's workflow becomes global (and stays in use by that application).
CREATE PROCEDURE "Workflows_MakeGlobal"("Workflow_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "ApplicationWorkflows" ("Application_Id", "Workflow_Id")
    SELECT W."Application_Id", W."Workflow_Id" FROM "Workflows" W WHERE W."Workflow_Id" = $1 AND W."Application_Id" IS NOT NULL
    ON CONFLICT DO NOTHING;
    UPDATE "Workflows" SET "Application_Id" = NULL, "Global_Indicator" = TRUE WHERE "Workflow_Id" = $1;
$$;

CREATE PROCEDURE "Workflows_AssignGlobalWorkflowToApplication"("Application_Id" integer, "Workflow_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "ApplicationWorkflows" ("Application_Id", "Workflow_Id") VALUES ($1, $2) ON CONFLICT DO NOTHING
$$;

-- An application stops using a global workflow; its own workflow is deleted.
CREATE PROCEDURE "Workflows_DeleteApplicationWorkflow"("Application_Id" integer, "Workflow_Id" integer)
LANGUAGE sql AS $$
    DELETE FROM "ApplicationWorkflows" WHERE "Application_Id" = $1 AND "Workflow_Id" = $2;
    DELETE FROM "Workflows" WHERE "Workflow_Id" = $2 AND "Application_Id" = $1;
$$;

-- Clones the workflow the XML names (WorkflowCloneData/Workflow: Workflow_Id, New_Workflow_Name and, for
-- an application's copy, New_Application_Id) with its steps, approvals and requirements; the steps share
-- their deployment plans.
CREATE FUNCTION "Workflows_CloneWorkflow"("WorkflowCloneData_Xml" text, INOUT "Workflow_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    doc xml := $1::xml;
    source_id integer := (xpath('/WorkflowCloneData/Workflow/Workflow_Id/text()', doc))[1]::text::integer;
    new_name varchar := (xpath('/WorkflowCloneData/Workflow/New_Workflow_Name/text()', doc))[1]::text;
    new_app integer := (xpath('/WorkflowCloneData/Workflow/New_Application_Id/text()', doc))[1]::text::integer;
BEGIN
    INSERT INTO "Workflows" ("Application_Id", "Workflow_Name", "Active_Indicator", "AutoIncrementRelease_Indicator",
        "AutoDeployRelease_Indicator", "AllowOutOfSequencePromotions_Indicator", "AutoCancelReleases_Indicator",
        "Build_AutoPromote_Indicator", "AllowLocalChanges_Indicator", "Global_Indicator", "Color_Code", "Build_DeploymentPlan_Id",
        "BuildImporterTemplate_Configuration")
    SELECT new_app, new_name, W."Active_Indicator", W."AutoIncrementRelease_Indicator", W."AutoDeployRelease_Indicator",
           W."AllowOutOfSequencePromotions_Indicator", W."AutoCancelReleases_Indicator", W."Build_AutoPromote_Indicator",
           W."AllowLocalChanges_Indicator", new_app IS NULL, W."Color_Code", W."Build_DeploymentPlan_Id",
           W."BuildImporterTemplate_Configuration"
      FROM "Workflows" W WHERE W."Workflow_Id" = source_id
    RETURNING "Workflows"."Workflow_Id" INTO "Workflow_Id";
    INSERT INTO "WorkflowSteps" SELECT $2, S."Environment_Id", S."Step_Sequence", S."DeploymentPlan_Id", S."AutoPromote_Indicator"
      FROM "WorkflowSteps" S WHERE S."Workflow_Id" = source_id;
    INSERT INTO "WorkflowStepApprovals" SELECT $2, A."Environment_Id", A."Approval_Sequence", A."Principal_Name", A."PrincipalType_Code",
           A."Approval_Description", A."OrGroup_Indicator", A."RequiredInGroup_Count"
      FROM "WorkflowStepApprovals" A WHERE A."Workflow_Id" = source_id;
    INSERT INTO "BuildPromotionRequirements" ("Workflow_Id", "Environment_Id", "Principal_Name", "RequiredInGroup_Count",
        "RequirementType_Code", "Requirement_Description")
    SELECT $2, R."Environment_Id", R."Principal_Name", R."RequiredInGroup_Count", R."RequirementType_Code", R."Requirement_Description"
      FROM "BuildPromotionRequirements" R WHERE R."Workflow_Id" = source_id;
END
$$;

-- Adds a step for the environment (last, or at the sequence given) or updates its plan and auto-promotion.
CREATE PROCEDURE "Workflows_CreateOrUpdateWorkflowStep"("Workflow_Id" integer, "Environment_Id" integer, "DeploymentPlan_Id" integer,
    "AutoPromote_Indicator" boolean, "Step_Sequence" integer)
LANGUAGE sql AS $$
    INSERT INTO "WorkflowSteps" ("Workflow_Id", "Environment_Id", "Step_Sequence", "DeploymentPlan_Id", "AutoPromote_Indicator")
    VALUES ($1, $2, COALESCE($5, (SELECT COALESCE(MAX(S."Step_Sequence"), 0) + 1 FROM "WorkflowSteps" S WHERE S."Workflow_Id" = $1)),
            $3, COALESCE($4, FALSE))
    ON CONFLICT ("Workflow_Id", "Environment_Id") DO UPDATE
        SET "DeploymentPlan_Id" = COALESCE(EXCLUDED."DeploymentPlan_Id", "WorkflowSteps"."DeploymentPlan_Id"),
            "AutoPromote_Indicator" = COALESCE($4, "WorkflowSteps"."AutoPromote_Indicator"),
            "Step_Sequence" = COALESCE($5, "WorkflowSteps"."Step_Sequence")
$$;

-- Deletes the step at the sequence; the later steps move up.
CREATE PROCEDURE "Workflows_DeleteStep"("Workflow_Id" integer, "Step_Sequence" integer)
LANGUAGE sql AS $$
    DELETE FROM "WorkflowSteps" WHERE "Workflow_Id" = $1 AND "Step_Sequence" = $2;
    UPDATE "WorkflowSteps" SET "Step_Sequence" = "Step_Sequence" - 1 WHERE "Workflow_Id" = $1 AND "Step_Sequence" > $2;
$$;

-- Swaps the step at the sequence with the one at the new sequence (nothing when there is none).
CREATE PROCEDURE "Workflows_MoveWorkflowStep"("Workflow_Id" integer, "Step_Sequence" integer, "New_Step_Sequence" integer)
LANGUAGE sql AS $$
    UPDATE "WorkflowSteps" S
       SET "Step_Sequence" = CASE WHEN S."Step_Sequence" = $2 THEN $3 ELSE $2 END
     WHERE S."Workflow_Id" = $1 AND S."Step_Sequence" IN ($2, $3)
       AND EXISTS (SELECT 1 FROM "WorkflowSteps" N WHERE N."Workflow_Id" = $1 AND N."Step_Sequence" = $3)
$$;

CREATE PROCEDURE "Workflows_SetBuildStep"("Workflow_Id" integer, "Build_DeploymentPlan_Id" integer, "BuildImporterTemplate_Configuration" text)
LANGUAGE sql AS $$
    UPDATE "Workflows" SET "Build_DeploymentPlan_Id" = $2, "BuildImporterTemplate_Configuration" = $3 WHERE "Workflow_Id" = $1
$$;

-- The approvals of a step, in order, under the names the older pages read.
CREATE FUNCTION "Workflows_GetPromotionApprovalRequirements"("Workflow_Id" integer, "Environment_Id" integer)
RETURNS TABLE ("Workflow_Id" integer, "Environment_Id" integer, "Approval_Sequence" integer, "User_Name" varchar,
    "Principal_Name" varchar, "ApprovalType_Code" char, "PrincipalType_Code" char, "Approval_Description" text,
    "Or_Indicator" boolean, "OrGroup_Indicator" boolean, "RequiredInGroup_Count" integer)
LANGUAGE sql STABLE AS $$
    SELECT A."Workflow_Id", A."Environment_Id", A."Approval_Sequence", A."Principal_Name", A."Principal_Name", A."PrincipalType_Code",
           A."PrincipalType_Code", A."Approval_Description", A."OrGroup_Indicator", A."OrGroup_Indicator", A."RequiredInGroup_Count"
      FROM "WorkflowStepApprovals" A
     WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2
     ORDER BY A."Approval_Sequence"
$$;

-- With the action code A and no sequence, adds an approval (last) unless the principal already has one on
-- the step, which AlreadyExists_Indicator then says; with A and a sequence, updates the one at the sequence;
-- with R, removes it.
CREATE FUNCTION "Workflows_AddOrRemoveApproval"("Workflow_Id" integer, "Environment_Id" integer, "Approval_Sequence" integer,
    "Principal_Name" varchar, "Approval_Description" text, "PrincipalType_Code" char, "OrGroup_Indicator" boolean,
    "RequiredInGroup_Count" integer, "Action_Code" char, INOUT "AlreadyExists_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    "AlreadyExists_Indicator" := FALSE;
    IF $9 = 'A' AND $3 IS NULL THEN
        IF EXISTS (SELECT 1 FROM "WorkflowStepApprovals" A WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2
                      AND A."Principal_Name" = $4 AND A."PrincipalType_Code" = COALESCE($6, 'U')) THEN
            "AlreadyExists_Indicator" := TRUE;
        ELSE
            INSERT INTO "WorkflowStepApprovals" VALUES ($1, $2,
                (SELECT COALESCE(MAX(A."Approval_Sequence"), 0) + 1 FROM "WorkflowStepApprovals" A WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2),
                $4, COALESCE($6, 'U'), $5, COALESCE($7, FALSE), $8);
        END IF;
    ELSIF $9 = 'A' THEN
        UPDATE "WorkflowStepApprovals" A
           SET "Principal_Name" = COALESCE($4, A."Principal_Name"), "Approval_Description" = $5,
               "PrincipalType_Code" = COALESCE($6, A."PrincipalType_Code"), "OrGroup_Indicator" = COALESCE($7, A."OrGroup_Indicator"),
               "RequiredInGroup_Count" = $8
         WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2 AND A."Approval_Sequence" = $3;
    ELSIF $9 = 'R' THEN
        DELETE FROM "WorkflowStepApprovals" A WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2 AND A."Approval_Sequence" = $3;
        UPDATE "WorkflowStepApprovals" A SET "Approval_Sequence" = A."Approval_Sequence" - 1
         WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2 AND A."Approval_Sequence" > $3;
    END IF;
END
$$;

-- Moves an approval one place up (U) or down (D), swapping it with its neighbour.
CREATE PROCEDURE "Workflows_MoveApproval"("Workflow_Id" integer, "Environment_Id" integer, "Approval_Sequence" integer, "Direction_Code" char)
LANGUAGE plpgsql AS $$
DECLARE
    other integer := CASE WHEN $4 = 'U' THEN $3 - 1 ELSE $3 + 1 END;
BEGIN
    IF EXISTS (SELECT 1 FROM "WorkflowStepApprovals" A WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2 AND A."Approval_Sequence" = other) THEN
        UPDATE "WorkflowStepApprovals" A SET "Approval_Sequence" = -1
         WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2 AND A."Approval_Sequence" = $3;
        UPDATE "WorkflowStepApprovals" A SET "Approval_Sequence" = $3
         WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2 AND A."Approval_Sequence" = other;
        UPDATE "WorkflowStepApprovals" A SET "Approval_Sequence" = other
         WHERE A."Workflow_Id" = $1 AND A."Environment_Id" = $2 AND A."Approval_Sequence" = -1;
    END IF;
END
$$;

CREATE FUNCTION "Promotions_GetRequirements"("Environment_Id" integer, "Workflow_Id" integer) RETURNS SETOF "BuildPromotionRequirements_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildPromotionRequirements_Extended" R
     WHERE ($1 IS NULL OR R."Environment_Id" = $1) AND ($2 IS NULL OR R."Workflow_Id" = $2)
     ORDER BY R."Requirement_Id"
$$;

-- Creates an approval requirement of a step (no id) or updates one.
CREATE FUNCTION "Promotions_CreateOrUpdateRequirement"("Environment_Id" integer, "Requirement_Description" text, "Workflow_Id" integer,
    "RequiredInGroup_Name" varchar, "RequiredInGroup_Count" integer, "RequirementType_Name" varchar, INOUT "Requirement_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $7 IS NULL THEN
        INSERT INTO "BuildPromotionRequirements" ("Workflow_Id", "Environment_Id", "Principal_Name", "RequiredInGroup_Count",
            "RequirementType_Code", "Requirement_Description")
        VALUES ($3, $1, $4, $5, $6, $2)
        RETURNING "BuildPromotionRequirements"."Requirement_Id" INTO "Requirement_Id";
    ELSE
        UPDATE "BuildPromotionRequirements" R
           SET "Principal_Name" = $4, "RequiredInGroup_Count" = $5, "RequirementType_Code" = COALESCE($6, R."RequirementType_Code"),
               "Requirement_Description" = $2
         WHERE R."Requirement_Id" = $7;
    END IF;
END
$$;

CREATE PROCEDURE "Promotions_DeleteRequirement"("Requirement_Id" integer)
LANGUAGE sql AS $$
    DELETE FROM "BuildPromotionRequirements" WHERE "Requirement_Id" = $1
$$;

-- The older promotion requirements of a workflow step (extensions stored as persisted-object XML, in
-- order), and where each stands for a build promoted to the step's environment, with the state users
-- edit on the promotion page.
CREATE TABLE "PromotionRequirements" (
    "Workflow_Id" integer NOT NULL,
    "Environment_Id" integer NOT NULL,
    "PromotionRequirement_Sequence" integer NOT NULL,
    "PromotionRequirement_Name" varchar NOT NULL,
    "PromotionRequirement_Description" text,
    "PromotionRequirement_Configuration" text NOT NULL,
    PRIMARY KEY ("Workflow_Id", "Environment_Id", "PromotionRequirement_Sequence"),
    FOREIGN KEY ("Workflow_Id", "Environment_Id") REFERENCES "WorkflowSteps" ON DELETE CASCADE
);

CREATE TABLE "PromotionRequirementStatuses" (
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Release_Number" varchar NOT NULL,
    "Build_Number" varchar NOT NULL,
    "Environment_Id" integer NOT NULL REFERENCES "Environments" ON DELETE CASCADE,
    "PromotionRequirement_Sequence" integer NOT NULL,
    "PromotionRequirementStatus_Code" char(1) NOT NULL,
    "PromotionRequirementStatus_Text" text,
    "PromotionRequirementState_Configuration" text,
    PRIMARY KEY ("Application_Id", "Release_Number", "Build_Number", "Environment_Id", "PromotionRequirement_Sequence")
);

CREATE VIEW "PromotionRequirements_Extended" AS
SELECT P.* FROM "PromotionRequirements" P;

CREATE FUNCTION "PromotionRequirements_GetPromotionRequirements"("Workflow_Id" integer, "Environment_Id" integer)
RETURNS SETOF "PromotionRequirements_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "PromotionRequirements_Extended" P
     WHERE P."Workflow_Id" = $1 AND P."Environment_Id" = $2
     ORDER BY P."PromotionRequirement_Sequence"
$$;

CREATE FUNCTION "PromotionRequirements_GetPromotionRequirement"("Workflow_Id" integer, "Environment_Id" integer, "PromotionRequirement_Sequence" integer)
RETURNS SETOF "PromotionRequirements_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "PromotionRequirements_Extended" P
     WHERE P."Workflow_Id" = $1 AND P."Environment_Id" = $2 AND P."PromotionRequirement_Sequence" = $3
$$;

-- Deletes the requirement at the sequence; the later ones move up.
CREATE PROCEDURE "PromotionRequirements_DeletePromotionRequirement"("Workflow_Id" integer, "Environment_Id" integer, "PromotionRequirement_Sequence" integer)
LANGUAGE sql AS $$
    DELETE FROM "PromotionRequirements"
     WHERE "Workflow_Id" = $1 AND "Environment_Id" = $2 AND "PromotionRequirement_Sequence" = $3;
    UPDATE "PromotionRequirements" SET "PromotionRequirement_Sequence" = "PromotionRequirement_Sequence" - 1
     WHERE "Workflow_Id" = $1 AND "Environment_Id" = $2 AND "PromotionRequirement_Sequence" > $3;
$$;

CREATE FUNCTION "PromotionRequirements_GetPromotionRequirementStatus"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar,
    "Environment_Id" integer, "PromotionRequirement_Sequence" integer) RETURNS SETOF "PromotionRequirementStatuses"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "PromotionRequirementStatuses" S
     WHERE S."Application_Id" = $1 AND S."Release_Number" = $2 AND S."Build_Number" = $3 AND S."Environment_Id" = $4
       AND S."PromotionRequirement_Sequence" = $5
$$;

CREATE PROCEDURE "PromotionRequirements_SetPromotionRequirementStatus"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar,
    "Environment_Id" integer, "PromotionRequirement_Sequence" integer, "PromotionRequirementStatus_Code" char,
    "PromotionRequirementStatus_Text" text, "PromotionRequirementState_Configuration" text)
LANGUAGE sql AS $$
    INSERT INTO "PromotionRequirementStatuses" VALUES ($1, $2, $3, $4, $5, $6, $7, $8)
    ON CONFLICT ("Application_Id", "Release_Number", "Build_Number", "Environment_Id", "PromotionRequirement_Sequence") DO UPDATE
        SET "PromotionRequirementStatus_Code" = EXCLUDED."PromotionRequirementStatus_Code",
            "PromotionRequirementStatus_Text" = EXCLUDED."PromotionRequirementStatus_Text",
            "PromotionRequirementState_Configuration" = EXCLUDED."PromotionRequirementState_Configuration"
$$;
