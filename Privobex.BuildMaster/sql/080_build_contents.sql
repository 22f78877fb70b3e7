-- What a build carries and what its promotions wait for: artifacts, container images, packages,
-- approvals received, and scheduled promotions (the rest of the build overview).

CREATE TABLE "BuildArtifacts" (
    "Build_Id" integer NOT NULL REFERENCES "Builds" ON DELETE CASCADE,
    "Artifact_Name" varchar NOT NULL,
    "Execution_Id" integer REFERENCES "Executions" ON DELETE SET NULL,
    "Artifact_Path" varchar,
    "Created_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Build_Id", "Artifact_Name")
);

CREATE TABLE "Containers" (
    "Container_Id" serial PRIMARY KEY,
    "Repository_Name" varchar NOT NULL,
    "SecureResource_Name" varchar,
    "Tag_Name" varchar,
    "Build_Id" integer REFERENCES "Builds" ON DELETE CASCADE,
    "AddedToBuildIn_Execution_Id" integer REFERENCES "Executions" ON DELETE SET NULL,
    "Image_Digest" varchar,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE
);

CREATE TABLE "Packages" (
    "Package_Id" serial PRIMARY KEY,
    "Package_Name" varchar NOT NULL,
    "PackageSource_Name" varchar NOT NULL,
    "Version_Text" varchar NOT NULL,
    "Build_Id" integer REFERENCES "Builds" ON DELETE CASCADE,
    "AddedToBuildIn_Execution_Id" integer REFERENCES "Executions" ON DELETE SET NULL,
    "InitialMetadata_SHA1_Bytes" bytea,
    "PackageType_Code" char(1),
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE
);

CREATE TABLE "BuildApprovalsReceived" (
    "Approval_Id" serial PRIMARY KEY,
    "Build_Id" integer NOT NULL REFERENCES "Builds" ON DELETE CASCADE,
    "PipelineStage_Name" varchar NOT NULL,
    "Original_Requirement_Id" integer,
    "RequirementType_Code" varchar,
    "User_Name" varchar,
    "Requirement_Description" varchar,
    "Comments_Text" varchar,
    "Received_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "BuildPromotionsScheduled" (
    "Build_Id" integer NOT NULL REFERENCES "Builds" ON DELETE CASCADE,
    "PipelineStage_Name" varchar NOT NULL,
    "PromoteOn_Date" timestamptz NOT NULL,
    "Comments_Text" varchar,
    "Variables_Xml" xml,
    "ScheduledBy_User_Name" varchar,
    PRIMARY KEY ("Build_Id", "PipelineStage_Name")
);

CREATE VIEW "BuildArtifacts_Extended" AS
SELECT BA.*, B."Build_Number", B."Application_Id", A."Application_Name", R."Release_Number"
  FROM "BuildArtifacts" BA
       JOIN "Builds" B ON B."Build_Id" = BA."Build_Id"
       JOIN "Applications" A ON A."Application_Id" = B."Application_Id"
       LEFT JOIN "Releases" R ON R."Release_Id" = B."Release_Id";

CREATE VIEW "Containers_Extended" AS
SELECT C.*, B."Application_Id", SR."SecureResource_Id" AS "ContainerSource_Id", C."SecureResource_Name" AS "ContainerSource_Name"
  FROM "Containers" C
       LEFT JOIN "Builds" B ON B."Build_Id" = C."Build_Id"
       LEFT JOIN "SecureResources" SR ON SR."SecureResource_Name" = C."SecureResource_Name" AND SR."Application_Id" IS NULL;

CREATE VIEW "Packages_Extended" AS
SELECT P.*, B."Application_Id", SR."ResourceType_Code" AS "PackageSourceType_Code"
  FROM "Packages" P
       LEFT JOIN "Builds" B ON B."Build_Id" = P."Build_Id"
       LEFT JOIN "SecureResources" SR ON SR."SecureResource_Name" = P."PackageSource_Name" AND SR."Application_Id" IS NULL;

CREATE VIEW "BuildApprovalsReceived_Extended" AS
SELECT BA.*, B."Build_Number", B."Application_Id", B."Pipeline_Name", A."Application_Name", R."Release_Number", R."Release_Name"
  FROM "BuildApprovalsReceived" BA
       JOIN "Builds" B ON B."Build_Id" = BA."Build_Id"
       JOIN "Applications" A ON A."Application_Id" = B."Application_Id"
       LEFT JOIN "Releases" R ON R."Release_Id" = B."Release_Id";

CREATE VIEW "BuildPromotionsScheduled_Extended" AS
SELECT S.*, B."Build_Number", B."Application_Id", R."Release_Number"
  FROM "BuildPromotionsScheduled" S
       JOIN "Builds" B ON B."Build_Id" = S."Build_Id"
       LEFT JOIN "Releases" R ON R."Release_Id" = B."Release_Id";

-- An event listener's execution (070_events.sql) with the application of its event occurrence, and the release and build its details
-- name (by number, or as those of the execution its Execution_Id names or of the approval its Approval_Id names).
CREATE VIEW "EventListenerExecutions_Extended" AS
SELECT X."Execution_Id", O."Event_Code", O."Application_Id",
       COALESCE(R."Release_Id", XB."Release_Id") AS "Release_Id", COALESCE(B."Build_Id", XB."Build_Id") AS "Build_Id"
  FROM "Executions" X
       LEFT JOIN "EventOccurences" O ON O."EventOccurence_Id" = X."EventOccurrence_Id"
       LEFT JOIN "EventOccurenceDetails" XN ON XN."EventOccurence_Id" = O."EventOccurence_Id" AND XN."Detail_Name" = 'Execution_Id'
       LEFT JOIN "Executions" OX ON OX."Execution_Id" = XN."Detail_Value"::integer
       LEFT JOIN "EventOccurenceDetails" AN ON AN."EventOccurence_Id" = O."EventOccurence_Id" AND AN."Detail_Name" = 'Approval_Id'
       LEFT JOIN "BuildApprovalsReceived" BA ON BA."Approval_Id" = AN."Detail_Value"::integer
       LEFT JOIN "Builds" XB ON XB."Build_Id" = COALESCE(OX."Build_Id", BA."Build_Id")
       LEFT JOIN "EventOccurenceDetails" RN ON RN."EventOccurence_Id" = O."EventOccurence_Id" AND RN."Detail_Name" = 'Release_Number'
       LEFT JOIN "Releases" R ON R."Application_Id" = O."Application_Id" AND R."Release_Number" = RN."Detail_Value"
       LEFT JOIN "EventOccurenceDetails" BN ON BN."EventOccurence_Id" = O."EventOccurence_Id" AND BN."Detail_Name" = 'Build_Number'
       LEFT JOIN "Builds" B ON B."Release_Id" = R."Release_Id" AND B."Build_Number" = BN."Detail_Value"
 WHERE X."ExecutionMode_Code" = 'E';

CREATE FUNCTION "Executions_GetEventListenerExecution"("Execution_Id" integer) RETURNS SETOF "EventListenerExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "EventListenerExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

-- Artifacts
CREATE PROCEDURE "Artifacts_CreateOrReplaceArtifact"("Build_Id" integer, "Artifact_Name" varchar, "Execution_Id" integer, "Artifact_Path" varchar)
LANGUAGE sql AS $$
    INSERT INTO "BuildArtifacts" ("Build_Id", "Artifact_Name", "Execution_Id", "Artifact_Path") VALUES ($1, $2, $3, $4)
    ON CONFLICT ("Build_Id", "Artifact_Name") DO UPDATE
        SET "Execution_Id" = EXCLUDED."Execution_Id", "Artifact_Path" = EXCLUDED."Artifact_Path", "Created_Date" = now()
$$;

CREATE PROCEDURE "Artifacts_ImportArtifact"("Build_Id" integer, "Artifact_Name" varchar, "Created_Date" timestamptz, "Artifact_Path" varchar, "Execution_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "BuildArtifacts" ("Build_Id", "Artifact_Name", "Created_Date", "Artifact_Path", "Execution_Id") VALUES ($1, $2, COALESCE($3, now()), $4, $5)
$$;

CREATE PROCEDURE "AdminEdit_PurgeArtifact"("Build_Id" integer, "Artifact_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "BuildArtifacts" BA WHERE BA."Build_Id" = $1 AND BA."Artifact_Name" = $2 $$;

CREATE FUNCTION "Artifacts_GetArtifact"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "Artifact_Name" varchar)
RETURNS SETOF "BuildArtifacts_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildArtifacts_Extended" BA
     WHERE BA."Application_Id" = $1 AND BA."Release_Number" IS NOT DISTINCT FROM $2 AND BA."Build_Number" = $3 AND BA."Artifact_Name" = $4
$$;

CREATE FUNCTION "Artifacts_GetArtifactByBuildId"("Build_Id" integer, "Artifact_Name" varchar) RETURNS SETOF "BuildArtifacts_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildArtifacts_Extended" BA WHERE BA."Build_Id" = $1 AND BA."Artifact_Name" = $2 $$;

CREATE FUNCTION "Artifacts_GetArtifacts"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "Artifact_Count" integer)
RETURNS SETOF "BuildArtifacts_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildArtifacts_Extended" BA
     WHERE ($1 IS NULL OR BA."Application_Id" = $1) AND ($2 IS NULL OR BA."Release_Number" = $2) AND ($3 IS NULL OR BA."Build_Number" = $3)
     ORDER BY BA."Created_Date" DESC LIMIT $4
$$;

CREATE FUNCTION "Artifacts_GetArtifactsForBuild"("Build_Id" integer) RETURNS SETOF "BuildArtifacts_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildArtifacts_Extended" BA WHERE BA."Build_Id" = $1 ORDER BY BA."Created_Date" DESC $$;

-- Container images
CREATE FUNCTION "Containers_CreateContainer"("Repository_Name" varchar, "SecureResource_Name" varchar, "Tag_Name" varchar, "Build_Id" integer,
    "AddedToBuildIn_Execution_Id" integer, "Image_Digest" varchar, "Active_Indicator" boolean, INOUT "Container_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Containers" ("Repository_Name", "SecureResource_Name", "Tag_Name", "Build_Id", "AddedToBuildIn_Execution_Id", "Image_Digest", "Active_Indicator")
    VALUES ($1, $2, $3, $4, $5, $6, COALESCE($7, TRUE))
    RETURNING "Container_Id"
$$;

CREATE PROCEDURE "Containers_DeleteContainer"("Container_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Containers" C WHERE C."Container_Id" = $1 $$;

CREATE PROCEDURE "Containers_SetActive"("Container_Id" integer, "Active_Indicator" boolean)
LANGUAGE sql AS $$ UPDATE "Containers" C SET "Active_Indicator" = $2 WHERE C."Container_Id" = $1 $$;

CREATE FUNCTION "Containers_GetContainers"("Repository_Name" varchar, "SecureResource_Name" varchar, "Tag_Name" varchar, "Application_Id" integer,
    "Build_Id" integer) RETURNS SETOF "Containers_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Containers_Extended" C
     WHERE ($1 IS NULL OR C."Repository_Name" = $1) AND ($2 IS NULL OR C."SecureResource_Name" = $2) AND ($3 IS NULL OR C."Tag_Name" = $3)
       AND ($4 IS NULL OR C."Application_Id" = $4) AND ($5 IS NULL OR C."Build_Id" = $5)
     ORDER BY C."Container_Id"
$$;

-- Packages
CREATE FUNCTION "Packages_CreatePackage"("Package_Name" varchar, "PackageSource_Name" varchar, "Version_Text" varchar, "Build_Id" integer,
    "AddedToBuildIn_Execution_Id" integer, "InitialMetadata_SHA1_Bytes" bytea, "PackageType_Code" char, INOUT "Package_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Packages" ("Package_Name", "PackageSource_Name", "Version_Text", "Build_Id", "AddedToBuildIn_Execution_Id", "InitialMetadata_SHA1_Bytes", "PackageType_Code")
    VALUES ($1, $2, $3, $4, $5, $6, $7)
    RETURNING "Package_Id"
$$;

CREATE PROCEDURE "Packages_DeletePackage"("Package_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Packages" P WHERE P."Package_Id" = $1 $$;

CREATE PROCEDURE "Packages_SetActive"("Package_Id" integer, "Active_Indicator" boolean)
LANGUAGE sql AS $$ UPDATE "Packages" P SET "Active_Indicator" = $2 WHERE P."Package_Id" = $1 $$;

CREATE FUNCTION "Packages_GetPackage"("Package_Id" integer) RETURNS SETOF "Packages_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Packages_Extended" P WHERE P."Package_Id" = $1 $$;

CREATE FUNCTION "Packages_GetPackages"("Build_Id" integer, "Package_Name" varchar, "PackageSource_Name" varchar) RETURNS SETOF "Packages_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Packages_Extended" P
     WHERE ($1 IS NULL OR P."Build_Id" = $1) AND ($2 IS NULL OR P."Package_Name" = $2) AND ($3 IS NULL OR P."PackageSource_Name" = $3)
     ORDER BY P."PackageSource_Name", P."Package_Name", P."Version_Text"
$$;

-- Approvals and scheduled promotions
CREATE FUNCTION "Promotions_AddApproval"("Build_Id" integer, "PipelineStage_Name" varchar, "Requirement_Id" integer, "RequirementType_Code" char,
    "User_Name" varchar, "Requirement_Description" varchar, "Comments_Text" varchar, INOUT "Approval_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    application_id integer;
BEGIN
    INSERT INTO "BuildApprovalsReceived" ("Build_Id", "PipelineStage_Name", "Original_Requirement_Id", "RequirementType_Code", "User_Name",
        "Requirement_Description", "Comments_Text")
    VALUES ($1, $2, $3, $4, COALESCE($5, "Session_GetUserName"()), $6, $7)
    RETURNING "Approval_Id" INTO "Approval_Id";
    SELECT B."Application_Id" INTO application_id FROM "Builds" B WHERE B."Build_Id" = $1;
    CALL "Events_RaiseEvent"('BLDAPR', application_id, "Approval_Id"::text, NULL, NULL, NULL, NULL);
END $$;

CREATE PROCEDURE "Promotions_DeleteApproval"("Approval_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "BuildApprovalsReceived" A WHERE A."Approval_Id" = $1 $$;

CREATE FUNCTION "Promotions_GetApprovalsReceived"("Build_Id" integer, "PipelineStage_Name" varchar, "Approval_Id" integer)
RETURNS SETOF "BuildApprovalsReceived_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildApprovalsReceived_Extended" A
     WHERE ($1 IS NULL OR A."Build_Id" = $1) AND ($2 IS NULL OR A."PipelineStage_Name" = $2) AND ($3 IS NULL OR A."Approval_Id" = $3)
     ORDER BY A."Approval_Id"
$$;

CREATE PROCEDURE "Promotions_SchedulePromotion"("Build_Id" integer, "PipelineStage_Name" varchar, "PromoteOn_Date" timestamptz, "Comments_Text" varchar,
    "Variables_Xml" xml)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $3 IS NULL THEN
        DELETE FROM "BuildPromotionsScheduled" S WHERE S."Build_Id" = $1 AND S."PipelineStage_Name" = $2;
    ELSE
        INSERT INTO "BuildPromotionsScheduled" ("Build_Id", "PipelineStage_Name", "PromoteOn_Date", "Comments_Text", "Variables_Xml", "ScheduledBy_User_Name")
        VALUES ($1, $2, $3, $4, $5, "Session_GetUserName"())
        ON CONFLICT ("Build_Id", "PipelineStage_Name") DO UPDATE
            SET "PromoteOn_Date" = EXCLUDED."PromoteOn_Date", "Comments_Text" = EXCLUDED."Comments_Text", "Variables_Xml" = EXCLUDED."Variables_Xml";
    END IF;
END $$;

CREATE FUNCTION "Promotions_GetScheduled"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar, "PipelineStage_Name" varchar,
    "Before_Date" timestamptz) RETURNS SETOF "BuildPromotionsScheduled_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildPromotionsScheduled_Extended" S
     WHERE ($1 IS NULL OR S."Application_Id" = $1) AND ($2 IS NULL OR S."Release_Number" = $2) AND ($3 IS NULL OR S."Build_Number" = $3)
       AND ($4 IS NULL OR S."PipelineStage_Name" = $4) AND ($5 IS NULL OR S."PromoteOn_Date" < $5)
     ORDER BY S."PromoteOn_Date"
$$;

CREATE FUNCTION "Promotions_GetScheduledForBuild"("Build_Id" integer, "PipelineStage_Name" varchar, "Before_Date" timestamptz)
RETURNS SETOF "BuildPromotionsScheduled_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildPromotionsScheduled_Extended" S
     WHERE S."Build_Id" = $1 AND ($2 IS NULL OR S."PipelineStage_Name" = $2) AND ($3 IS NULL OR S."PromoteOn_Date" < $3)
     ORDER BY S."PromoteOn_Date"
$$;

CREATE FUNCTION "Promotions_ImportPromotion"("Build_Id" integer, "Promoted_Date" timestamptz, "PromotedBy_Name" varchar, "Comments_Text" varchar,
    "PromotionStatus_Name" varchar, "StatusOverriddenBy_User_Name" varchar, "StatusOverriddenReason_Text" varchar, "StatusOverridden_Date" timestamptz,
    "Forced_Indicator" boolean, "PipelineStage_Name" varchar, INOUT "Promotion_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "BuildPromotions" ("Build_Id", "Promoted_Date", "PromotedBy_User_Name", "Comments_Text", "PromotionStatus_Name",
        "StatusOverriddenBy_User_Name", "StatusOverriddenReason_Text", "StatusOverridden_Date", "Forced_Indicator", "PipelineStage_Name")
    VALUES ($1, COALESCE($2, now()), $3, $4, COALESCE($5, 'Completed'), $6, $7, $8, COALESCE($9, FALSE), $10)
    RETURNING "Promotion_Id"
$$;
