-- The older calls of builds (StoredProcsOlder.cs, StoredProcs.cs): a build named by application, release and
-- build number is promoted to an environment (the pipeline stage of the environment's name) and its promotion
-- completed; the approvals of the release's workflow step a user may give, and given; a build execution's
-- reports. The promotion calls stand beside their current forms, which take other arguments.

-- Promotes the build to the environment (a promotion to the stage of the environment's name, made the build's
-- furthest). The older call's start date, sequence override and variables have no counterpart on a promotion.
CREATE PROCEDURE "Builds_PromoteBuild"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "Comments_Text" varchar,
    "ExecutionStart_Date" timestamptz, "ForcePromotion_Indicator" boolean, "OverrideEnvironmentSequence_Indicator" boolean,
    "PromoteTo_Environment_Id" integer, "PromotionVariables_Xml" text, "ExecutionVariables_Xml" text)
LANGUAGE plpgsql AS $$
BEGIN
    PERFORM "Builds_PromoteBuild"(B."Build_Id", $4, $6, E."Environment_Name", TRUE, NULL)
       FROM "Builds" B
       JOIN "Releases" R ON R."Release_Id" = B."Release_Id"
       JOIN "Environments" E ON E."Environment_Id" = $8
      WHERE B."Application_Id" = $1 AND R."Release_Number" = $2 AND B."Build_Number" = $3;
END $$;

-- Completes the build's latest promotion to the environment (made first when there is none), with the reason
-- given as the status override's.
CREATE PROCEDURE "Builds_CompletePromotion"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar,
    "Environment_Id" integer, "StatusOverriddenReason_Text" varchar)
LANGUAGE plpgsql AS $$
DECLARE
    build_id integer;
    stage_name varchar;
    promotion_id integer;
BEGIN
    SELECT B."Build_Id" INTO build_id
      FROM "Builds" B JOIN "Releases" R ON R."Release_Id" = B."Release_Id"
     WHERE B."Application_Id" = $1 AND R."Release_Number" = $2 AND B."Build_Number" = $3;
    SELECT E."Environment_Name" INTO stage_name FROM "Environments" E WHERE E."Environment_Id" = $4;
    IF build_id IS NULL OR stage_name IS NULL THEN
        RAISE EXCEPTION 'Build % of release % or environment % not found.', $3, $2, $4 USING ERRCODE = 'no_data_found';
    END IF;
    SELECT P."Promotion_Id" INTO promotion_id FROM "BuildPromotions" P
     WHERE P."Build_Id" = build_id AND P."PipelineStage_Name" = stage_name ORDER BY P."Promotion_Id" DESC LIMIT 1;
    IF promotion_id IS NULL THEN
        promotion_id := "Builds_PromoteBuild"(build_id, NULL, FALSE, stage_name, TRUE, NULL);
    END IF;
    CALL "Builds_CompletePromotion"(promotion_id, 'Completed', $5);
END $$;

-- The approvals of the release's workflow step for the environment that the user (or one of the groups, one a
-- line) may give, each with the approval the build received for it, if any.
CREATE FUNCTION "Builds_GetPromotionRequiredApprovalsByUser"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar,
    "Environment_Id" integer, "User_Name" varchar, "GroupNames_Text" text)
RETURNS TABLE ("Workflow_Id" integer, "Environment_Id" integer, "Approval_Sequence" integer, "Principal_Name" varchar,
    "PrincipalType_Code" char, "Approval_Description" text, "Approval_Id" integer, "Approved_User_Name" varchar,
    "Approval_Comments_Text" varchar, "Approved_Date" timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT WA."Workflow_Id", WA."Environment_Id", WA."Approval_Sequence", WA."Principal_Name", WA."PrincipalType_Code", WA."Approval_Description",
           BA."Approval_Id", BA."User_Name", BA."Comments_Text", BA."Received_Date"
      FROM "Builds" B
      JOIN "Releases" R ON R."Release_Id" = B."Release_Id"
      JOIN "Environments" E ON E."Environment_Id" = $4
      JOIN "WorkflowStepApprovals" WA ON WA."Workflow_Id" = R."Workflow_Id" AND WA."Environment_Id" = $4
      LEFT JOIN "BuildApprovalsReceived" BA ON BA."Build_Id" = B."Build_Id" AND BA."PipelineStage_Name" = E."Environment_Name"
                                            AND BA."Original_Requirement_Id" = WA."Approval_Sequence"
     WHERE B."Application_Id" = $1 AND R."Release_Number" = $2 AND B."Build_Number" = $3
       AND ((WA."PrincipalType_Code" = 'U' AND WA."Principal_Name" = $5)
         OR (WA."PrincipalType_Code" = 'G' AND WA."Principal_Name" = ANY (string_to_array(COALESCE($6, ''), E'\n'))))
     ORDER BY WA."Approval_Sequence"
$$;

-- Gives the build the approval at Approval_Sequence of the release's workflow step for the environment, when the
-- user (or one of the groups, one a line) may give it and it was not given yet.
CREATE PROCEDURE "Builds_AddApproval"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "Environment_Id" integer,
    "Approval_Sequence" integer, "User_Name" varchar, "GroupNames_Text" text, "Comments_Text" varchar)
LANGUAGE sql AS $$
    INSERT INTO "BuildApprovalsReceived" ("Build_Id", "PipelineStage_Name", "Original_Requirement_Id", "RequirementType_Code", "User_Name",
        "Requirement_Description", "Comments_Text")
    SELECT B."Build_Id", E."Environment_Name", A."Approval_Sequence", A."PrincipalType_Code", $6, A."Approval_Description", $8
      FROM "Builds" B
      JOIN "Environments" E ON E."Environment_Id" = $4
      JOIN "Builds_GetPromotionRequiredApprovalsByUser"($1, $2, $3, $4, $6, $7) A ON A."Approval_Sequence" = $5
     WHERE B."Application_Id" = $1 AND B."Build_Number" = $3
       AND B."Release_Id" = (SELECT R."Release_Id" FROM "Releases" R WHERE R."Application_Id" = $1 AND R."Release_Number" = $2)
       AND A."Approval_Id" IS NULL;
$$;

-- The reports an execution produced, in order.
CREATE FUNCTION "BuildOutputs_GetOutputs"("Execution_Id" integer) RETURNS SETOF "BuildOutputs"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildOutputs" O WHERE O."Execution_Id" = $1 ORDER BY O."Output_Sequence"
$$;
