-- Application groups, applications, pipelines (by name), releases and builds.

CREATE VIEW "Applications_Extended" AS
SELECT A.*, AG."ApplicationGroup_Name"
  FROM "Applications" A
       LEFT JOIN "ApplicationGroups" AG ON AG."ApplicationGroup_Id" = A."ApplicationGroup_Id";

CREATE VIEW "Releases_Extended" AS
SELECT R.*, A."Application_Name", P."Pipeline_Id", P."Pipeline_Color",
       FB."Build_Id" AS "Furthest_Build_Id", FB."Furthest_PipelineStage_Name",
       LB."Build_Id" AS "Latest_Build_Id", LB."Build_Number" AS "Latest_Build_Number", LB."CreatedOn_Date" AS "Latest_Build_CreatedOn_Date",
       LP."PipelineStage_Name" AS "Latest_Promotion_PipelineStage_Name", LP."PromotionStatus_Name" AS "Latest_PromotionStatus_Name",
       LP."Promoted_Date" AS "Latest_Promoted_Date", LX.*
  FROM "Releases" R
       JOIN "Applications" A ON A."Application_Id" = R."Application_Id"
       LEFT JOIN LATERAL (SELECT * FROM "Pipelines" P
                           WHERE P."Pipeline_Name" = R."Pipeline_Name" AND (P."Application_Id" = R."Application_Id" OR P."Application_Id" IS NULL)
                           ORDER BY P."Application_Id" NULLS LAST LIMIT 1) P ON TRUE
       LEFT JOIN "Builds" FB ON FB."Release_Id" = R."Release_Id" AND FB."Build_Number" = R."Furthest_Build_Number"
       LEFT JOIN LATERAL (SELECT * FROM "Builds" B WHERE B."Release_Id" = R."Release_Id"
                           ORDER BY B."Build_Sequence" DESC LIMIT 1) LB ON TRUE
       LEFT JOIN LATERAL (SELECT BP.* FROM "BuildPromotions" BP JOIN "Builds" PB ON PB."Build_Id" = BP."Build_Id"
                           WHERE PB."Release_Id" = R."Release_Id"
                           ORDER BY BP."Promoted_Date" DESC LIMIT 1) LP ON TRUE
       LEFT JOIN LATERAL (SELECT X."Execution_Id" AS "Latest_Execution_Id", X."ExecutionRunState_Code" AS "Latest_Execution_RunState_Code",
                                 X."ExecutionStatus_Code" AS "Latest_Execution_Status_Code", X."Environment_Id" AS "Latest_Execution_Environment_Id",
                                 X."Start_Date" AS "Latest_Execution_Start_Date"
                            FROM "Executions" X JOIN "Builds" XB ON XB."Build_Id" = X."Build_Id"
                           WHERE XB."Release_Id" = R."Release_Id" AND X."ExecutionMode_Code" = 'S'
                           ORDER BY X."Execution_Id" DESC LIMIT 1) LX ON TRUE;

CREATE VIEW "Releases_Slim" AS
SELECT R.*, A."Application_Name", P."Pipeline_Id", P."Pipeline_Color"
  FROM "Releases" R
       JOIN "Applications" A ON A."Application_Id" = R."Application_Id"
       LEFT JOIN LATERAL (SELECT * FROM "Pipelines" P
                           WHERE P."Pipeline_Name" = R."Pipeline_Name" AND (P."Application_Id" = R."Application_Id" OR P."Application_Id" IS NULL)
                           ORDER BY P."Application_Id" NULLS LAST LIMIT 1) P ON TRUE;

CREATE VIEW "Builds_Extended" AS
SELECT B.*, A."Application_Name", R."Release_Number", R."Release_Name", R."Release_Sequence", R."ReleaseStatus_Name",
       P."Pipeline_Id", LP.*, LX.*
  FROM "Builds" B
       JOIN "Applications" A ON A."Application_Id" = B."Application_Id"
       LEFT JOIN "Releases" R ON R."Release_Id" = B."Release_Id"
       LEFT JOIN LATERAL (SELECT * FROM "Pipelines" P
                           WHERE P."Pipeline_Name" = B."Pipeline_Name" AND (P."Application_Id" = B."Application_Id" OR P."Application_Id" IS NULL)
                           ORDER BY P."Application_Id" NULLS LAST LIMIT 1) P ON TRUE
       LEFT JOIN LATERAL (SELECT BP."PipelineStage_Name" AS "Latest_PipelineStage_Name", BP."Promotion_Id" AS "Latest_Promotion_Id", BP."Promoted_Date" AS "Latest_Promotion_Date"
                            FROM "BuildPromotions" BP WHERE BP."Build_Id" = B."Build_Id" ORDER BY BP."Promotion_Id" DESC LIMIT 1) LP ON TRUE
       LEFT JOIN LATERAL (SELECT X."Execution_Id" AS "Latest_Execution_Id", X."ExecutionRunState_Code" AS "Latest_Execution_RunState_Code",
                                 X."ExecutionStatus_Code" AS "Latest_Execution_Status_Code", X."Environment_Id" AS "Latest_Execution_Environment_Id"
                            FROM "Executions" X WHERE X."Promotion_Id" = LP."Latest_Promotion_Id" AND X."ExecutionMode_Code" = 'S'
                           ORDER BY X."Execution_Id" DESC LIMIT 1) LX ON TRUE;

CREATE VIEW "Builds_Slim" AS
SELECT B."Build_Id", B."Application_Id", B."Release_Id", B."Pipeline_Name", B."CreatedOn_Date" FROM "Builds" B;

CREATE VIEW "ReleaseNotes_Extended" AS
SELECT N.*, N."CreatedBy_User_Name" AS "ModifiedBy_User_Name", N."CreatedOn_Date" AS "ModifiedOn_Date", B."Build_Number"
  FROM "ReleaseNotes" N LEFT JOIN "Builds" B ON B."Build_Id" = N."Build_Id";

CREATE VIEW "BuildNotes_Extended" AS
SELECT N.*, B."Build_Number", B."Release_Id", B."Application_Id"
  FROM "BuildNotes" N JOIN "Builds" B ON B."Build_Id" = N."Build_Id";

-- Application groups
CREATE FUNCTION "ApplicationGroups_GetApplicationGroups"() RETURNS SETOF "ApplicationGroups"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ApplicationGroups" ORDER BY "ApplicationGroup_Name" $$;

CREATE FUNCTION "ApplicationGroups_GetApplicationGroup"("ApplicationGroup_Id" integer) RETURNS SETOF "ApplicationGroups"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ApplicationGroups" G WHERE G."ApplicationGroup_Id" = $1 $$;

CREATE FUNCTION "ApplicationGroups_CreateOrUpdateApplicationGroup"(INOUT "ApplicationGroup_Id" integer, "ApplicationGroup_Name" varchar,
    "ApplicationGroup_Description" text, "Parent_ApplicationGroup_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "ApplicationGroups" ("ApplicationGroup_Name", "ApplicationGroup_Description", "Parent_ApplicationGroup_Id")
        VALUES ($2, $3, $4) RETURNING "ApplicationGroup_Id" INTO "ApplicationGroup_Id";
    ELSE
        UPDATE "ApplicationGroups" G SET "ApplicationGroup_Name" = $2, "ApplicationGroup_Description" = $3, "Parent_ApplicationGroup_Id" = $4
         WHERE G."ApplicationGroup_Id" = $1;
    END IF;
END $$;

-- An empty name is no group: the id stays null.
CREATE FUNCTION "ApplicationGroups_GetOrCreateApplicationGroup"("ApplicationGroup_Name" varchar, INOUT "ApplicationGroup_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    SELECT G."ApplicationGroup_Id" INTO "ApplicationGroup_Id" FROM "ApplicationGroups" G WHERE G."ApplicationGroup_Name" = $1;
    IF "ApplicationGroup_Id" IS NULL AND $1 <> '' THEN
        INSERT INTO "ApplicationGroups" ("ApplicationGroup_Name") VALUES ($1) RETURNING "ApplicationGroup_Id" INTO "ApplicationGroup_Id";
    END IF;
END $$;

CREATE PROCEDURE "ApplicationGroups_DeleteApplicationGroup"("ApplicationGroup_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ApplicationGroups" G WHERE G."ApplicationGroup_Id" = $1 $$;

-- Applications (a name is unique: a second application of the same name is refused)
CREATE FUNCTION "Applications_CreateApplication"("Application_Name" varchar, "ReleaseNumber_Scheme_Name" varchar, "BuildNumber_Scheme_Name" varchar,
    "ApplicationGroup_Id" integer, "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz, "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz, "Application_Description" text, "ApplicationConfiguration_Xml" xml, "Raft_Name" varchar,
    INOUT "Application_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF EXISTS (SELECT 1 FROM "Applications" A WHERE A."Application_Name" = $1) THEN
        RAISE EXCEPTION 'An application named "%" already exists.', $1 USING ERRCODE = 'unique_violation';
    END IF;

    INSERT INTO "Applications" ("Application_Name", "ReleaseNumber_Scheme_Name", "BuildNumber_Scheme_Name", "ApplicationGroup_Id",
        "CreatedBy_User_Name", "CreatedOn_Date", "ModifiedBy_User_Name", "ModifiedOn_Date", "Application_Description",
        "ApplicationConfiguration_Xml", "Raft_Name")
    VALUES ($1, $2, $3, $4,
        COALESCE($5, "Session_GetUserName"()), COALESCE($6, now()), COALESCE($7, $5, "Session_GetUserName"()), COALESCE($8, $6, now()), $9,
        $10, $11)
    RETURNING "Application_Id" INTO "Application_Id";
END $$;

CREATE PROCEDURE "Applications_EditApplication"("Application_Id" integer, "Application_Name" varchar, "Application_Description" text,
    "ApplicationGroup_Id" integer, "ReleaseNumber_Scheme_Name" varchar, "BuildNumber_Scheme_Name" varchar, "ApplicationConfiguration_Xml" xml, "Raft_Name" varchar)
LANGUAGE sql AS $$
    UPDATE "Applications" A
       SET "Application_Name" = COALESCE($2, A."Application_Name"),
           "Application_Description" = $3,
           "ApplicationGroup_Id" = $4,
           "ReleaseNumber_Scheme_Name" = COALESCE($5, A."ReleaseNumber_Scheme_Name"),
           "BuildNumber_Scheme_Name" = COALESCE($6, A."BuildNumber_Scheme_Name"),
           "ApplicationConfiguration_Xml" = COALESCE($7, A."ApplicationConfiguration_Xml"),
           "Raft_Name" = COALESCE($8, A."Raft_Name"),
           "ModifiedBy_User_Name" = "Session_GetUserName"(),
           "ModifiedOn_Date" = now()
     WHERE A."Application_Id" = $1
$$;

CREATE PROCEDURE "Applications_DeactivateApplication"("Application_Id" integer)
LANGUAGE sql AS $$ UPDATE "Applications" A SET "Active_Indicator" = FALSE WHERE A."Application_Id" = $1 $$;

CREATE PROCEDURE "Applications_ReactivateApplication"("Application_Id" integer)
LANGUAGE sql AS $$ UPDATE "Applications" A SET "Active_Indicator" = TRUE WHERE A."Application_Id" = $1 $$;

CREATE PROCEDURE "Applications_PurgeApplicationData"("Application_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Applications" A WHERE A."Application_Id" = $1 $$;

CREATE FUNCTION "Applications_GetApplication"("Application_Id" integer, "Application_Name" varchar) RETURNS SETOF "Applications_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Applications_Extended" A WHERE A."Application_Id" = $1 OR ($1 IS NULL AND A."Application_Name" = $2)
$$;

CREATE FUNCTION "Applications_GetApplications"("Application_Count" integer, "IncludeInactive_Indicator" boolean) RETURNS SETOF "Applications_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Applications_Extended" A WHERE A."Active_Indicator" OR COALESCE($2, FALSE)
     ORDER BY A."Application_Name" LIMIT $1
$$;

CREATE FUNCTION "Applications_GetLatestPipelineBuilds"("ApplicationGroup_Id" integer) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT DISTINCT ON (B."Application_Id", B."Pipeline_Name") B.*
      FROM "Builds_Extended" B JOIN "Applications" A ON A."Application_Id" = B."Application_Id"
     WHERE A."Active_Indicator" AND ($1 IS NULL OR A."ApplicationGroup_Id" = $1)
     ORDER BY B."Application_Id", B."Pipeline_Name", B."Build_Id" DESC
$$;

-- Pipelines by name
CREATE FUNCTION "Pipelines_GetPipelinesUsedByApplications"() RETURNS TABLE ("Application_Id" integer, "Pipeline_Name" varchar)
LANGUAGE sql STABLE AS $$
    SELECT DISTINCT R."Application_Id", R."Pipeline_Name" FROM "Releases" R WHERE R."Pipeline_Name" IS NOT NULL
$$;

-- Include_Active / Include_Inactive: 'Y' to rename in active / in other releases and builds.
CREATE PROCEDURE "Pipelines_RenamePipeline"("Old_Pipeline_Name" varchar, "New_Pipeline_Name" varchar, "LimitTo_Application_Id" integer,
    "Include_Active" char, "Include_Inactive" char)
LANGUAGE sql AS $$
    UPDATE "Releases" R SET "Pipeline_Name" = $2
     WHERE R."Pipeline_Name" = $1 AND ($3 IS NULL OR R."Application_Id" = $3)
       AND ((R."ReleaseStatus_Name" = 'Active' AND $4 = 'Y') OR (R."ReleaseStatus_Name" <> 'Active' AND $5 = 'Y'));
    UPDATE "Builds" B SET "Pipeline_Name" = $2
     WHERE B."Pipeline_Name" = $1 AND ($3 IS NULL OR B."Application_Id" = $3)
       AND ((B."BuildStatus_Name" = 'Active' AND $4 = 'Y') OR (B."BuildStatus_Name" <> 'Active' AND $5 = 'Y'))
$$;

-- Releases (a number is unique within its application)
CREATE PROCEDURE "Releases_CreateOrUpdateRelease"("Application_Id" integer, "Release_Number" varchar, "Pipeline_Name" varchar, "Release_Name" varchar)
LANGUAGE sql AS $$
    INSERT INTO "Releases" ("Application_Id", "Release_Number", "Pipeline_Name", "Release_Name", "Release_Sequence", "CreatedBy_User_Name", "ModifiedBy_User_Name")
    VALUES ($1, $2, $3, COALESCE($4, $2),
            (SELECT COALESCE(max(R."Release_Sequence"), 0) + 1 FROM "Releases" R WHERE R."Application_Id" = $1),
            "Session_GetUserName"(), "Session_GetUserName"())
    ON CONFLICT ("Application_Id", "Release_Number") DO UPDATE
        SET "Pipeline_Name" = COALESCE(EXCLUDED."Pipeline_Name", "Releases"."Pipeline_Name"),
            "Release_Name" = EXCLUDED."Release_Name",
            "ModifiedBy_User_Name" = EXCLUDED."ModifiedBy_User_Name",
            "ModifiedOn_Date" = now()
$$;

CREATE PROCEDURE "Releases_CancelRelease"("Application_Id" integer, "Release_Number" varchar, "CancelledReason_Text" varchar)
LANGUAGE sql AS $$
    UPDATE "Releases" R SET "ReleaseStatus_Name" = 'Cancelled', "CancelledReason_Text" = $3,
           "CancelledBy_User_Name" = "Session_GetUserName"(), "CancelledOn_Date" = now()
     WHERE R."Application_Id" = $1 AND R."Release_Number" = $2
$$;

CREATE PROCEDURE "Releases_UnCancelRelease"("Application_Id" integer, "Release_Number" varchar)
LANGUAGE sql AS $$
    UPDATE "Releases" R SET "ReleaseStatus_Name" = 'Active', "CancelledReason_Text" = NULL, "CancelledBy_User_Name" = NULL, "CancelledOn_Date" = NULL
     WHERE R."Application_Id" = $1 AND R."Release_Number" = $2
$$;

CREATE PROCEDURE "Releases_PurgeReleaseData"("Application_Id" integer, "Release_Number" varchar)
LANGUAGE sql AS $$ DELETE FROM "Releases" R WHERE R."Application_Id" = $1 AND R."Release_Number" = $2 $$;

-- The release takes the sequence given; the releases from there to its old place move one step to make room.
CREATE PROCEDURE "Releases_ResequenceRelease"("Application_Id" integer, "Release_Number" varchar, "Release_Sequence" bigint)
LANGUAGE sql AS $$
    UPDATE "Releases" R SET "Release_Sequence" = CASE WHEN R."Release_Number" = $2 THEN $3
            WHEN O."Release_Sequence" < $3 THEN R."Release_Sequence" - 1 ELSE R."Release_Sequence" + 1 END
      FROM "Releases" O
     WHERE O."Application_Id" = $1 AND O."Release_Number" = $2 AND R."Application_Id" = $1
       AND (R."Release_Number" = $2 OR R."Release_Sequence" BETWEEN LEAST(O."Release_Sequence" + 1, $3) AND GREATEST(O."Release_Sequence" - 1, $3))
$$;

CREATE PROCEDURE "Releases_SetFurthestBuild"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar)
LANGUAGE sql AS $$ UPDATE "Releases" R SET "Furthest_Build_Number" = $3 WHERE R."Application_Id" = $1 AND R."Release_Number" = $2 $$;

CREATE PROCEDURE "Releases_SetCIInfo"("Release_Id" integer, "CIProject_Name" varchar, "CIScope_Name" varchar)
LANGUAGE sql AS $$ UPDATE "Releases" R SET "CIProject_Name" = $2, "CIScope_Name" = $3 WHERE R."Release_Id" = $1 $$;

CREATE PROCEDURE "Releases_SetGitInfo"("Release_Id" integer, "GitRepository_Name" varchar, "GitBranch_Name" varchar)
LANGUAGE sql AS $$ UPDATE "Releases" R SET "GitRepository_Name" = $2, "GitBranch_Name" = $3 WHERE R."Release_Id" = $1 $$;

CREATE PROCEDURE "Releases_SetConfigurationFileVersion"("Application_Id" integer, "Release_Number" varchar, "ConfigurationFile_Id" integer, "Version_Number" integer)
LANGUAGE sql AS $$
    INSERT INTO "ReleaseConfigurationFiles" ("Release_Id", "ConfigurationFile_Id", "Version_Number")
    SELECT R."Release_Id", $3, $4 FROM "Releases" R WHERE R."Application_Id" = $1 AND R."Release_Number" = $2
    ON CONFLICT ("Release_Id", "ConfigurationFile_Id") DO UPDATE SET "Version_Number" = EXCLUDED."Version_Number"
$$;

CREATE FUNCTION "Releases_ImportRelease"("Application_Id" integer, "Release_Number" varchar, "ReleaseStatus_Name" varchar, "Release_Name" varchar,
    "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz, "ModifiedBy_User_Name" varchar, "ModifiedOn_Date" timestamptz,
    "CancelledBy_User_Name" varchar, "CancelledOn_Date" timestamptz, "CancelledReason_Text" varchar, "Release_Sequence" bigint,
    "Pipeline_Name" varchar, "Furthest_Build_Number" varchar, INOUT "Release_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Releases" ("Application_Id", "Release_Number", "ReleaseStatus_Name", "Release_Name", "CreatedBy_User_Name", "CreatedOn_Date",
        "ModifiedBy_User_Name", "ModifiedOn_Date", "CancelledBy_User_Name", "CancelledOn_Date", "CancelledReason_Text", "Release_Sequence",
        "Pipeline_Name", "Furthest_Build_Number")
    VALUES ($1, $2, COALESCE($3, 'Active'), $4, $5, COALESCE($6, now()), $7, COALESCE($8, now()), $9, $10, $11,
        COALESCE($12, (SELECT COALESCE(max(R."Release_Sequence"), 0) + 1 FROM "Releases" R WHERE R."Application_Id" = $1)), $13, $14)
    RETURNING "Release_Id"
$$;

CREATE FUNCTION "Releases_GetReleaseById"("Release_Id" integer) RETURNS SETOF "Releases_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Releases_Extended" R WHERE R."Release_Id" = $1 $$;

CREATE FUNCTION "Releases_GetReleaseSlim"("Application_Id" integer, "Release_Number" varchar) RETURNS SETOF "Releases_Slim"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Releases_Slim" R WHERE R."Application_Id" = $1 AND R."Release_Number" = $2 $$;

CREATE FUNCTION "Releases_GetReleaseSlimById"("Release_Id" integer) RETURNS SETOF "Releases_Slim"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Releases_Slim" R WHERE R."Release_Id" = $1 $$;

CREATE FUNCTION "Releases_GetReleases"("Application_Id" integer, "ReleaseStatus_Name" varchar, "Pipeline_Name" varchar, "Release_Count" integer)
RETURNS SETOF "Releases_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Releases_Extended" R
     WHERE ($1 IS NULL OR R."Application_Id" = $1) AND ($2 IS NULL OR R."ReleaseStatus_Name" = $2) AND ($3 IS NULL OR R."Pipeline_Name" = $3)
     ORDER BY R."Application_Id", R."Release_Sequence" DESC
     LIMIT $4
$$;

CREATE FUNCTION "Releases_GetReleasesSlim"("Application_Id" integer, "ReleaseStatus_Name" varchar, "Release_Count" integer)
RETURNS SETOF "Releases_Slim"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Releases_Slim" R
     WHERE ($1 IS NULL OR R."Application_Id" = $1) AND ($2 IS NULL OR lower(R."ReleaseStatus_Name") = lower($2))
     ORDER BY R."Application_Id", R."Release_Sequence" DESC
     LIMIT $3
$$;

CREATE FUNCTION "Releases_CreateOrUpdateReleaseNote"("Release_Id" integer, "Notes_Text" text, "Build_Id" integer, INOUT "ReleaseNote_Sequence" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $4 IS NULL THEN
        INSERT INTO "ReleaseNotes" ("Release_Id", "ReleaseNote_Sequence", "Build_Id", "Notes_Text", "CreatedBy_User_Name")
        SELECT $1, COALESCE(max(N."ReleaseNote_Sequence"), 0) + 1, $3, $2, "Session_GetUserName"() FROM "ReleaseNotes" N WHERE N."Release_Id" = $1
        RETURNING "ReleaseNote_Sequence" INTO "ReleaseNote_Sequence";
    ELSE
        UPDATE "ReleaseNotes" N SET "Notes_Text" = $2, "Build_Id" = $3 WHERE N."Release_Id" = $1 AND N."ReleaseNote_Sequence" = $4;
    END IF;
END $$;

CREATE PROCEDURE "Releases_DeleteReleaseNote"("Release_Id" integer, "ReleaseNote_Sequence" integer)
LANGUAGE sql AS $$ DELETE FROM "ReleaseNotes" N WHERE N."Release_Id" = $1 AND N."ReleaseNote_Sequence" = $2 $$;

CREATE FUNCTION "Releases_GetReleaseNote"("Release_Id" integer, "ReleaseNote_Sequence" integer) RETURNS SETOF "ReleaseNotes_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ReleaseNotes_Extended" N WHERE N."Release_Id" = $1 AND N."ReleaseNote_Sequence" = $2 $$;

CREATE FUNCTION "Releases_GetReleaseNotes"("Release_Id" integer, "Build_Id" integer) RETURNS SETOF "ReleaseNotes_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ReleaseNotes_Extended" N WHERE N."Release_Id" = $1 AND ($2 IS NULL OR N."Build_Id" = $2) ORDER BY N."ReleaseNote_Sequence"
$$;

CREATE FUNCTION "Releases_CreateOrUpdateReleaseTargetDate"("Release_Id" integer, "Target_Name" varchar, "Start_Date" timestamptz, "End_Date" timestamptz,
    INOUT "ReleaseTargetDate_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $5 IS NULL THEN
        INSERT INTO "ReleaseTargetDates" ("Release_Id", "Target_Name", "Start_Date", "End_Date") VALUES ($1, $2, $3, $4)
        RETURNING "ReleaseTargetDate_Id" INTO "ReleaseTargetDate_Id";
    ELSE
        UPDATE "ReleaseTargetDates" T SET "Release_Id" = $1, "Target_Name" = $2, "Start_Date" = $3, "End_Date" = $4 WHERE T."ReleaseTargetDate_Id" = $5;
    END IF;
END $$;

CREATE PROCEDURE "Releases_DeleteReleaseTargetDate"("ReleaseTargetDate_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ReleaseTargetDates" T WHERE T."ReleaseTargetDate_Id" = $1 $$;

CREATE FUNCTION "Releases_GetReleaseTargetDates"("Release_Id" integer) RETURNS SETOF "ReleaseTargetDates"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ReleaseTargetDates" T WHERE $1 IS NULL OR T."Release_Id" = $1 ORDER BY T."Start_Date" $$;

-- Builds (a number is unique within its release)
CREATE FUNCTION "Builds_CreateBuild"("Application_Id" integer, "Release_Id" integer, "Build_Number" varchar, "Variables_Table" jsonb,
    "Pipeline_Name" varchar, "BuildConfiguration_Xml" xml, INOUT "Build_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    seq integer;
    release_number varchar;
BEGIN
    SELECT COALESCE(max(B."Build_Sequence"), 0) + 1 INTO seq
      FROM "Builds" B WHERE B."Application_Id" = $1 AND B."Release_Id" IS NOT DISTINCT FROM $2;

    IF EXISTS (SELECT 1 FROM "Builds" B WHERE B."Application_Id" = $1 AND B."Release_Id" IS NOT DISTINCT FROM $2
                                        AND B."Build_Number" = COALESCE($3, seq::varchar)) THEN
        RAISE EXCEPTION 'Build % already exists.', COALESCE($3, seq::varchar) USING ERRCODE = 'unique_violation';
    END IF;

    INSERT INTO "Builds" ("Application_Id", "Release_Id", "Build_Number", "Build_Sequence", "Pipeline_Name", "BuildConfiguration_Xml",
        "CreatedBy_User_Name", "ModifiedBy_User_Name")
    VALUES ($1, $2, COALESCE($3, seq::varchar), seq,
        COALESCE($5, (SELECT R."Pipeline_Name" FROM "Releases" R WHERE R."Release_Id" = $2)), $6,
        "Session_GetUserName"(), "Session_GetUserName"())
    RETURNING "Build_Id" INTO "Build_Id";

    INSERT INTO "BuildVariables" ("Build_Id", "Variable_Name", "Variable_Value", "ValueType_Code", "Sensitive_Indicator", "EvaluateVariables_Indicator")
    SELECT "Build_Id", v->>'Variable_Name', decode(v->>'Variable_Value', 'base64'), COALESCE(v->>'ValueType_Code', 'S'),
           COALESCE(v->>'Sensitive_Indicator', 'N') IN ('Y', 'true'), COALESCE(v->>'EvaluateVariables_Indicator', 'N') IN ('Y', 'true')
      FROM jsonb_array_elements(COALESCE($4, '[]'::jsonb)) v;

    IF $2 IS NOT NULL THEN
        UPDATE "Releases" R SET "Furthest_Build_Number" = COALESCE(R."Furthest_Build_Number", COALESCE($3, seq::varchar)) WHERE R."Release_Id" = $2;
    END IF;
    SELECT R."Release_Number" INTO release_number FROM "Releases" R WHERE R."Release_Id" = $2;
    CALL "Events_RaiseEvent"('BLDNEW', $1, COALESCE($3, seq::varchar), release_number, NULL, NULL, NULL);
END $$;

CREATE FUNCTION "Builds_ImportBuild"("Release_Id" integer, "Application_Id" integer, "Build_Number" varchar, "BuildStatus_Name" varchar,
    "Rejection_Notes" varchar, "CreatedBy_User_Name" varchar, "CreatedOn_Date" timestamptz, "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz, "RejectedBy_User_Name" varchar, "Rejected_Date" timestamptz, "Build_Sequence" integer,
    "Furthest_PipelineStage_Name" varchar, INOUT "Build_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "Builds" ("Release_Id", "Application_Id", "Build_Number", "BuildStatus_Name", "Rejection_Notes", "CreatedBy_User_Name",
        "CreatedOn_Date", "ModifiedBy_User_Name", "ModifiedOn_Date", "RejectedBy_User_Name", "Rejected_Date", "Build_Sequence",
        "Furthest_PipelineStage_Name", "Pipeline_Name")
    VALUES ($1, $2, $3, COALESCE($4, 'Active'), $5, $6, COALESCE($7, now()), $8, COALESCE($9, now()), $10, $11,
        COALESCE($12, (SELECT COALESCE(max(B."Build_Sequence"), 0) + 1 FROM "Builds" B WHERE B."Release_Id" = $1)), $13,
        (SELECT R."Pipeline_Name" FROM "Releases" R WHERE R."Release_Id" = $1))
    RETURNING "Build_Id"
$$;

CREATE PROCEDURE "Builds_UpdateBuild"("Build_Id" integer, "Build_Number" varchar, "Release_Id" integer, "Pipeline_Name" varchar)
LANGUAGE sql AS $$
    UPDATE "Builds" B SET "Build_Number" = COALESCE($2, B."Build_Number"), "Release_Id" = COALESCE($3, B."Release_Id"),
           "Pipeline_Name" = COALESCE($4, B."Pipeline_Name"), "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
     WHERE B."Build_Id" = $1
$$;

CREATE PROCEDURE "Builds_SetBuildNumber"("Build_Id" integer, "Build_Number" varchar)
LANGUAGE sql AS $$ UPDATE "Builds" B SET "Build_Number" = $2 WHERE B."Build_Id" = $1 $$;

CREATE PROCEDURE "Builds_SetBuildConfig"("Build_Id" integer, "Build_Configuration" xml)
LANGUAGE sql AS $$ UPDATE "Builds" B SET "BuildConfiguration_Xml" = $2 WHERE B."Build_Id" = $1 $$;

CREATE PROCEDURE "Builds_SetCIInfo"("Build_Id" integer, "CIProject_Name" varchar, "CIBuild_Id" varchar)
LANGUAGE sql AS $$ UPDATE "Builds" B SET "CIProject_Name" = $2, "CIBuild_Id" = $3 WHERE B."Build_Id" = $1 $$;

CREATE PROCEDURE "Builds_SetDockerInfo"("Build_Id" integer, "DockerRepository_Name" varchar)
LANGUAGE sql AS $$ UPDATE "Builds" B SET "DockerRepository_Name" = $2 WHERE B."Build_Id" = $1 $$;

CREATE PROCEDURE "Builds_SetGitInfo"("Build_Id" integer, "GitRepository_Name" varchar, "GitBranch_Name" varchar, "GitCommit_Hash" bytea)
LANGUAGE sql AS $$ UPDATE "Builds" B SET "GitRepository_Name" = $2, "GitBranch_Name" = $3, "GitCommit_Hash" = $4 WHERE B."Build_Id" = $1 $$;

CREATE PROCEDURE "Builds_RejectBuild"("Build_Id" integer, "Rejection_Notes" varchar)
LANGUAGE sql AS $$
    UPDATE "Builds" B SET "BuildStatus_Name" = 'Rejected', "Rejection_Notes" = $2, "RejectedBy_User_Name" = "Session_GetUserName"(), "Rejected_Date" = now()
     WHERE B."Build_Id" = $1
$$;

CREATE PROCEDURE "Builds_PurgeBuildData"("Build_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Builds" B WHERE B."Build_Id" = $1 $$;

CREATE FUNCTION "Builds_GetBuild"("Application_Id" integer, "Release_Number" varchar, "Build_Number" varchar) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Builds_Extended" B WHERE B."Application_Id" = $1 AND B."Release_Number" IS NOT DISTINCT FROM $2 AND B."Build_Number" = $3
$$;

CREATE FUNCTION "Builds_GetBuildById"("Build_Id" integer) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Builds_Extended" B WHERE B."Build_Id" = $1 $$;

CREATE FUNCTION "Builds_GetBuilds"("Application_Id" integer, "Release_Number" varchar, "BuildStatus_Name" varchar, "Build_Count" integer)
RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Builds_Extended" B
     WHERE ($1 IS NULL OR B."Application_Id" = $1) AND ($2 IS NULL OR B."Release_Number" = $2) AND ($3 IS NULL OR lower(B."BuildStatus_Name") = lower($3))
     ORDER BY B."Build_Id" DESC
     LIMIT $4
$$;

CREATE FUNCTION "Builds_GetBuildsForRelease"("Release_Id" integer, "BuildStatus_Name" varchar, "Build_Count" integer) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Builds_Extended" B WHERE B."Release_Id" = $1 AND ($2 IS NULL OR B."BuildStatus_Name" = $2)
     ORDER BY B."Build_Sequence" DESC LIMIT $3
$$;

CREATE FUNCTION "Builds_GetBuildsWithGitInfo"("Application_Id" integer, "GitRepository_Name" varchar, "GitBranch_Name" varchar, "GitCommit_Hash" bytea,
    "Max_Count" integer) RETURNS SETOF "Builds_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Builds_Extended" B
     WHERE ($1 IS NULL OR B."Application_Id" = $1) AND ($2 IS NULL OR B."GitRepository_Name" = $2)
       AND ($3 IS NULL OR B."GitBranch_Name" = $3) AND ($4 IS NULL OR B."GitCommit_Hash" = $4)
     ORDER BY B."Build_Id" DESC LIMIT $5
$$;

CREATE FUNCTION "Builds_CreateOrUpdateBuildNote"("Build_Id" integer, "Notes_Text" text, INOUT "BuildNote_Sequence" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $3 IS NULL THEN
        INSERT INTO "BuildNotes" ("Build_Id", "BuildNote_Sequence", "Notes_Text", "CreatedBy_User_Name")
        SELECT $1, COALESCE(max(N."BuildNote_Sequence"), 0) + 1, $2, "Session_GetUserName"() FROM "BuildNotes" N WHERE N."Build_Id" = $1
        RETURNING "BuildNote_Sequence" INTO "BuildNote_Sequence";
    ELSE
        UPDATE "BuildNotes" N SET "Notes_Text" = $2 WHERE N."Build_Id" = $1 AND N."BuildNote_Sequence" = $3;
    END IF;
END $$;

CREATE PROCEDURE "Builds_DeleteBuildNote"("Build_Id" integer, "BuildNote_Sequence" integer)
LANGUAGE sql AS $$ DELETE FROM "BuildNotes" N WHERE N."Build_Id" = $1 AND N."BuildNote_Sequence" = $2 $$;

CREATE FUNCTION "Builds_GetBuildNote"("Build_Id" integer, "BuildNote_Sequence" integer) RETURNS SETOF "BuildNotes_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "BuildNotes_Extended" N WHERE N."Build_Id" = $1 AND N."BuildNote_Sequence" = $2 $$;

CREATE FUNCTION "Builds_GetBuildNotes"("Release_Id" integer, "Build_Id" integer) RETURNS SETOF "BuildNotes_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildNotes_Extended" N WHERE ($1 IS NULL OR N."Release_Id" = $1) AND ($2 IS NULL OR N."Build_Id" = $2)
     ORDER BY N."Build_Id", N."BuildNote_Sequence"
$$;
