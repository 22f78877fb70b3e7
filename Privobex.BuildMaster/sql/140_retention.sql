-- Retention policies (what the retention runner purges) and their executions; image-based
-- services; containers running on servers; and the remaining build and cluster queries.
-- PurgeType_Code: A artifacts, B builds, R releases, L execution logs.

CREATE TABLE "RetentionPolicies" (
    "RetentionPolicy_Id" serial PRIMARY KEY,
    "RetentionPolicy_Name" varchar NOT NULL,
    "PurgeType_Code" char(1) NOT NULL,
    "PurgeIn_Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "PurgeIn_ApplicationGroup_Id" integer REFERENCES "ApplicationGroups" ON DELETE CASCADE,
    "PurgeIn_OnlyDeployedReleases_Indicator" boolean NOT NULL DEFAULT FALSE,
    "PurgeIn_OnlyRejectedBuilds_Indicator" boolean NOT NULL DEFAULT FALSE,
    "PurgeOrphanedArtifacts_Indicator" boolean NOT NULL DEFAULT FALSE,
    "PurgeIn_Pipeline_Name" varchar,
    "PurgeIn_Environment_Id" integer REFERENCES "Environments" ON DELETE CASCADE,
    "Retention_Count" integer,
    "Retention_Size" bigint,
    "Retention_Days_Count" integer,
    "PurgeWindow_Start_Minutes" integer,
    "PurgeWindow_Duration_Minutes" integer,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE
);

ALTER TABLE "Executions" ADD FOREIGN KEY ("RetentionPolicy_Id") REFERENCES "RetentionPolicies" ON DELETE SET NULL;

CREATE TABLE "ImageBasedServices" (
    "ImageBasedService_Id" serial PRIMARY KEY,
    "ImageBasedService_Name" varchar NOT NULL UNIQUE,
    "Capabilities_Csv" varchar,
    "Repository_Name" varchar,
    "TagFilter_Text" varchar,
    "Credential_Name" varchar
);

CREATE TABLE "ServerContainers" (
    "Server_Id" integer NOT NULL REFERENCES "Servers" ON DELETE CASCADE,
    "Container_Name" varchar NOT NULL,
    "Image_Digest" varchar,
    "Image_Name" varchar,
    "Recorded_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Server_Id", "Container_Name")
);

CREATE VIEW "RetentionPolicies_Extended" AS
SELECT P.*, A."Application_Name" AS "PurgeIn_Application_Name", AG."ApplicationGroup_Name" AS "PurgeIn_ApplicationGroup_Name",
       E."Environment_Name" AS "PurgeIn_Environment_Name"
  FROM "RetentionPolicies" P
       LEFT JOIN "Applications" A ON A."Application_Id" = P."PurgeIn_Application_Id"
       LEFT JOIN "ApplicationGroups" AG ON AG."ApplicationGroup_Id" = P."PurgeIn_ApplicationGroup_Id"
       LEFT JOIN "Environments" E ON E."Environment_Id" = P."PurgeIn_Environment_Id";

CREATE VIEW "RetentionPolicyExecutions" AS
SELECT X.*, P."RetentionPolicy_Name", P."PurgeType_Code"
  FROM "Executions_Extended" X JOIN "RetentionPolicies" P ON P."RetentionPolicy_Id" = X."RetentionPolicy_Id"
 WHERE X."ExecutionMode_Code" = 'R';

CREATE VIEW "BuildTriggerExecutions_Extended" AS
SELECT * FROM "Executions_Extended" WHERE "ExecutionMode_Code" = 'T';

CREATE VIEW "ServerContainers_Extended" AS
SELECT C.*, S."Server_Name" FROM "ServerContainers" C JOIN "Servers" S ON S."Server_Id" = C."Server_Id";

-- The latest deployment (pipeline stage target execution) of each application to each environment.
CREATE VIEW "Applications_LatestEnvironmentExecutions" AS
SELECT DISTINCT ON (X."Application_Id", X."Environment_Id")
       X."Application_Id", A."ApplicationGroup_Id", X."Environment_Id", X."Environment_Name", X."Execution_Id", X."Build_Id", X."Build_Number",
       X."Release_Id", X."Release_Number", X."PipelineStage_Name", X."ExecutionStart_Date", X."ExecutionEnded_Date",
       X."ExecutionRunState_Code", X."ExecutionStatus_Code", X."ExecutionStatus_Name"
  FROM "PipelineStageTargetExecutions_Extended" X JOIN "Applications" A ON A."Application_Id" = X."Application_Id"
 WHERE X."Environment_Id" IS NOT NULL
 ORDER BY X."Application_Id", X."Environment_Id", X."Execution_Id" DESC;

-- Retention policies
CREATE FUNCTION "RetentionPolicies_CreateOrUpdateRetentionPolicy"("RetentionPolicy_Name" varchar, "PurgeType_Code" char, "PurgeIn_Application_Id" integer,
    "PurgeIn_ApplicationGroup_Id" integer, "PurgeIn_OnlyDeployedReleases_Indicator" boolean, "PurgeIn_OnlyRejectedBuilds_Indicator" boolean,
    "PurgeOrphanedArtifacts_Indicator" boolean, "PurgeIn_Pipeline_Name" varchar, "PurgeIn_Environment_Id" integer, "Retention_Count" integer,
    "Retention_Size" bigint, "Retention_Days_Count" integer, "PurgeWindow_Start_Minutes" integer, "PurgeWindow_Duration_Minutes" integer,
    "Active_Indicator" boolean, INOUT "RetentionPolicy_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $16 IS NULL THEN
        INSERT INTO "RetentionPolicies" ("RetentionPolicy_Name", "PurgeType_Code", "PurgeIn_Application_Id", "PurgeIn_ApplicationGroup_Id",
            "PurgeIn_OnlyDeployedReleases_Indicator", "PurgeIn_OnlyRejectedBuilds_Indicator", "PurgeOrphanedArtifacts_Indicator", "PurgeIn_Pipeline_Name",
            "PurgeIn_Environment_Id", "Retention_Count", "Retention_Size", "Retention_Days_Count", "PurgeWindow_Start_Minutes", "PurgeWindow_Duration_Minutes",
            "Active_Indicator")
        VALUES ($1, $2, $3, $4, COALESCE($5, FALSE), COALESCE($6, FALSE), COALESCE($7, FALSE), NULLIF($8, ''), $9, $10, $11, $12, $13, $14, COALESCE($15, TRUE))
        RETURNING "RetentionPolicy_Id" INTO "RetentionPolicy_Id";
    ELSE
        UPDATE "RetentionPolicies" P
           SET "RetentionPolicy_Name" = $1, "PurgeType_Code" = $2, "PurgeIn_Application_Id" = $3, "PurgeIn_ApplicationGroup_Id" = $4,
               "PurgeIn_OnlyDeployedReleases_Indicator" = COALESCE($5, FALSE), "PurgeIn_OnlyRejectedBuilds_Indicator" = COALESCE($6, FALSE),
               "PurgeOrphanedArtifacts_Indicator" = COALESCE($7, FALSE), "PurgeIn_Pipeline_Name" = NULLIF($8, ''), "PurgeIn_Environment_Id" = $9,
               "Retention_Count" = $10, "Retention_Size" = $11, "Retention_Days_Count" = $12, "PurgeWindow_Start_Minutes" = $13,
               "PurgeWindow_Duration_Minutes" = $14, "Active_Indicator" = COALESCE($15, P."Active_Indicator")
         WHERE P."RetentionPolicy_Id" = $16;
    END IF;
END $$;

CREATE PROCEDURE "RetentionPolicies_DeleteRetentionPolicy"("RetentionPolicy_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "RetentionPolicies" P WHERE P."RetentionPolicy_Id" = $1 $$;

CREATE FUNCTION "RetentionPolicies_GetRetentionPolicy"("RetentionPolicy_Id" integer) RETURNS SETOF "RetentionPolicies_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "RetentionPolicies_Extended" P WHERE P."RetentionPolicy_Id" = $1 $$;

CREATE FUNCTION "RetentionPolicies_GetRetentionPolicies"("IncludeInactive_Indicator" boolean) RETURNS SETOF "RetentionPolicies_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "RetentionPolicies_Extended" P WHERE P."Active_Indicator" OR COALESCE($1, FALSE) ORDER BY P."RetentionPolicy_Name"
$$;

-- The builds a policy reaches (its application or group, pipeline, environment, rejected only),
-- newest first within each application, numbered.
CREATE FUNCTION "RetentionPolicies_BuildsInScope"("RetentionPolicy_Id" integer)
RETURNS TABLE ("Build_Id" integer, "Created_Date" timestamptz, "Build_Rank" bigint)
LANGUAGE sql STABLE AS $$
    SELECT B."Build_Id", B."CreatedOn_Date", row_number() OVER (PARTITION BY B."Application_Id" ORDER BY B."Build_Id" DESC)
      FROM "Builds" B
           JOIN "Applications" A ON A."Application_Id" = B."Application_Id"
           JOIN "RetentionPolicies" P ON P."RetentionPolicy_Id" = $1
     WHERE (P."PurgeIn_Application_Id" IS NULL OR B."Application_Id" = P."PurgeIn_Application_Id")
       AND (P."PurgeIn_ApplicationGroup_Id" IS NULL OR A."ApplicationGroup_Id" = P."PurgeIn_ApplicationGroup_Id")
       AND (P."PurgeIn_Pipeline_Name" IS NULL OR B."Pipeline_Name" = P."PurgeIn_Pipeline_Name")
       AND (NOT P."PurgeIn_OnlyRejectedBuilds_Indicator" OR B."BuildStatus_Name" = 'Rejected')
       AND (P."PurgeIn_Environment_Id" IS NULL
            OR EXISTS (SELECT 1 FROM "Executions" X WHERE X."Build_Id" = B."Build_Id" AND X."Environment_Id" = P."PurgeIn_Environment_Id"))
$$;

-- An item is kept while it is among the newest Retention_Count or younger than Retention_Days_Count
-- days; a policy with neither limit purges nothing.
CREATE FUNCTION "RetentionPolicies_IsPastRetention"("RetentionPolicy_Id" integer, "Item_Rank" bigint, "Item_Date" timestamptz) RETURNS boolean
LANGUAGE sql STABLE AS $$
    SELECT (P."Retention_Count" IS NOT NULL OR P."Retention_Days_Count" IS NOT NULL)
       AND (P."Retention_Count" IS NULL OR $2 > P."Retention_Count")
       AND (P."Retention_Days_Count" IS NULL OR $3 < now() - make_interval(days => P."Retention_Days_Count"))
      FROM "RetentionPolicies" P WHERE P."RetentionPolicy_Id" = $1
$$;

CREATE FUNCTION "RetentionPolicies_GetBuildsToPurge"("RetentionPolicy_Id" integer) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT B.* FROM "Builds_Extended" B JOIN "RetentionPolicies_BuildsInScope"($1) S ON S."Build_Id" = B."Build_Id"
     WHERE "RetentionPolicies_IsPastRetention"($1, S."Build_Rank", S."Created_Date")
     ORDER BY B."Build_Id"
$$;

CREATE FUNCTION "RetentionPolicies_GetBuildsWithLogsToPurge"("RetentionPolicy_Id" integer) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT B.* FROM "Builds_Extended" B JOIN "RetentionPolicies_BuildsInScope"($1) S ON S."Build_Id" = B."Build_Id"
     WHERE "RetentionPolicies_IsPastRetention"($1, S."Build_Rank", S."Created_Date")
       AND EXISTS (SELECT 1 FROM "Executions" X JOIN "ScopedExecutionLogEntries" L ON L."Execution_Id" = X."Execution_Id" WHERE X."Build_Id" = B."Build_Id")
     ORDER BY B."Build_Id"
$$;

CREATE FUNCTION "RetentionPolicies_GetArtifactsToPurge"("RetentionPolicy_Id" integer) RETURNS SETOF "BuildArtifacts_Extended"
LANGUAGE sql STABLE AS $$
    SELECT BA.* FROM (
        SELECT BA.*, row_number() OVER (PARTITION BY BA."Application_Id" ORDER BY BA."Created_Date" DESC) AS "Artifact_Rank"
          FROM "BuildArtifacts_Extended" BA JOIN "RetentionPolicies_BuildsInScope"($1) S ON S."Build_Id" = BA."Build_Id") R
    JOIN "BuildArtifacts_Extended" BA ON BA."Build_Id" = R."Build_Id" AND BA."Artifact_Name" = R."Artifact_Name"
     WHERE "RetentionPolicies_IsPastRetention"($1, R."Artifact_Rank", R."Created_Date")
     ORDER BY BA."Created_Date"
$$;

CREATE FUNCTION "RetentionPolicies_GetReleasesToPurge"("RetentionPolicy_Id" integer) RETURNS SETOF "Releases_Extended"
LANGUAGE sql STABLE AS $$
    SELECT RE.* FROM (
        SELECT R."Release_Id", R."CreatedOn_Date", row_number() OVER (PARTITION BY R."Application_Id" ORDER BY R."Release_Sequence" DESC) AS "Release_Rank"
          FROM "Releases" R
               JOIN "Applications" A ON A."Application_Id" = R."Application_Id"
               JOIN "RetentionPolicies" P ON P."RetentionPolicy_Id" = $1
         WHERE (P."PurgeIn_Application_Id" IS NULL OR R."Application_Id" = P."PurgeIn_Application_Id")
           AND (P."PurgeIn_ApplicationGroup_Id" IS NULL OR A."ApplicationGroup_Id" = P."PurgeIn_ApplicationGroup_Id")
           AND (P."PurgeIn_Pipeline_Name" IS NULL OR R."Pipeline_Name" = P."PurgeIn_Pipeline_Name")
           AND (NOT P."PurgeIn_OnlyDeployedReleases_Indicator" OR R."ReleaseStatus_Name" = 'Deployed')) K
    JOIN "Releases_Extended" RE ON RE."Release_Id" = K."Release_Id"
     WHERE "RetentionPolicies_IsPastRetention"($1, K."Release_Rank", K."CreatedOn_Date")
     ORDER BY RE."Release_Id"
$$;

CREATE FUNCTION "Executions_GetRetentionPolicyExecution"("Execution_Id" integer) RETURNS SETOF "RetentionPolicyExecutions"
LANGUAGE sql STABLE AS $$ SELECT * FROM "RetentionPolicyExecutions" X WHERE X."Execution_Id" = $1 $$;

CREATE FUNCTION "Executions_GetBuildTriggerExecution"("Execution_Id" integer) RETURNS SETOF "BuildTriggerExecutions_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildTriggerExecutions_Extended" X WHERE X."Execution_Id" = $1 $$;

-- Image-based services
CREATE FUNCTION "ImageBasedServices_CreateOrUpdateImageBasedService"("ImageBasedService_Name" varchar, "Capabilities_Csv" varchar, "Repository_Name" varchar,
    "TagFilter_Text" varchar, "Credential_Name" varchar, INOUT "ImageBasedService_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $6 IS NULL THEN
        INSERT INTO "ImageBasedServices" ("ImageBasedService_Name", "Capabilities_Csv", "Repository_Name", "TagFilter_Text", "Credential_Name")
        VALUES ($1, $2, $3, $4, $5) RETURNING "ImageBasedService_Id" INTO "ImageBasedService_Id";
    ELSE
        UPDATE "ImageBasedServices" S SET "ImageBasedService_Name" = $1, "Capabilities_Csv" = $2, "Repository_Name" = $3, "TagFilter_Text" = $4,
               "Credential_Name" = $5
         WHERE S."ImageBasedService_Id" = $6;
    END IF;
END $$;

CREATE PROCEDURE "ImageBasedServices_DeleteImageBasedService"("ImageBasedService_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ImageBasedServices" S WHERE S."ImageBasedService_Id" = $1 $$;

CREATE FUNCTION "ImageBasedServices_GetImageBasedService"("ImageBasedService_Id" integer, "ImageBasedService_Name" varchar) RETURNS SETOF "ImageBasedServices"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ImageBasedServices" S WHERE S."ImageBasedService_Id" = $1 OR ($1 IS NULL AND S."ImageBasedService_Name" = $2)
$$;

CREATE FUNCTION "ImageBasedServices_GetImageBasedServices"() RETURNS SETOF "ImageBasedServices"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ImageBasedServices" ORDER BY "ImageBasedService_Name" $$;

-- Containers running on servers. Containers_Table: [{"Container_Name", "Image_Digest", "Image_Name"}]; it replaces the server's list.
CREATE PROCEDURE "Servers_RecordRunningContainers"("Server_Id" integer, "Containers_Table" jsonb)
LANGUAGE sql AS $$
    DELETE FROM "ServerContainers" C WHERE C."Server_Id" = $1;
    INSERT INTO "ServerContainers" ("Server_Id", "Container_Name", "Image_Digest", "Image_Name")
    SELECT DISTINCT ON (c->>'Container_Name') $1, c->>'Container_Name', c->>'Image_Digest', c->>'Image_Name'
      FROM jsonb_array_elements(COALESCE($2, '[]'::jsonb)) c;
$$;

CREATE FUNCTION "Servers_GetContainers"("Server_Id" integer) RETURNS SETOF "ServerContainers_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ServerContainers_Extended" C WHERE C."Server_Id" = $1 ORDER BY C."Container_Name" $$;

CREATE FUNCTION "Servers_GetContainersByDigest"("Image_Digest" varchar) RETURNS SETOF "ServerContainers_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ServerContainers_Extended" C WHERE C."Image_Digest" = $1 ORDER BY C."Server_Name", C."Container_Name" $$;

-- Remaining queries
CREATE FUNCTION "Applications_GetLatestEnvironmentExecutions"("Application_Id" integer, "ApplicationGroup_Id" integer)
RETURNS SETOF "Applications_LatestEnvironmentExecutions"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Applications_LatestEnvironmentExecutions" L
     WHERE ($1 IS NULL OR L."Application_Id" = $1) AND ($2 IS NULL OR L."ApplicationGroup_Id" = $2)
$$;

-- The latest earlier build of the same application and pipeline that was deployed.
CREATE FUNCTION "Builds_GetPreviousDeployedBuild"("Build_Id" integer) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT P.* FROM "Builds" B
           JOIN "Builds_Extended" P ON P."Application_Id" = B."Application_Id" AND P."Pipeline_Name" IS NOT DISTINCT FROM B."Pipeline_Name"
                                   AND P."Build_Id" < B."Build_Id" AND P."BuildStatus_Name" = 'Deployed'
     WHERE B."Build_Id" = $1
     ORDER BY P."Build_Id" DESC LIMIT 1
$$;

-- Pending executions claimed by a node that stopped checking in (5 minutes) go back to the pool.
CREATE PROCEDURE "ClusterNodes_ReassignStaleJobs"()
LANGUAGE sql AS $$
    UPDATE "Executions" X SET "ClusterNode_Id" = NULL
     WHERE X."ExecutionRunState_Code" = 'P' AND X."ClusterNode_Id" IN
           (SELECT N."ClusterNode_Id" FROM "ClusterNodes" N WHERE N."LastCheckIn_Date" < now() - interval '5 minutes')
$$;

CREATE PROCEDURE "Database_UpdateStats"()
LANGUAGE sql AS $$ ANALYZE $$;
