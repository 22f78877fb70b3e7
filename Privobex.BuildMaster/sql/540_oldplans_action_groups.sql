-- The oldest action group pages (Applications/Plans): an action group (their "plan") is placed in an
-- application's environment, for one deployable or for all. A placement (their "plan action group") is an
-- action group of the application's deployment plan for that environment; a group placed twice is linked. A
-- placement has its own server and deployable, and may override the group's name, description, activity and
-- predicate.
ALTER TABLE "DeploymentPlanActionGroups"
    ADD "Deployable_Id" integer REFERENCES "Deployables" ON DELETE SET NULL,
    ADD "Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    ADD "OverridesReferenced_Indicator" boolean NOT NULL DEFAULT FALSE,
    ADD "ActionGroup_Name" varchar,
    ADD "ActionGroup_Description" text,
    ADD "Active_Indicator" boolean,
    ADD "Predicate_Configuration" text;

ALTER TABLE "ActionGroups"
    ADD "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    ADD "CreatedBy_User_Name" varchar DEFAULT "Session_GetUserName"(),
    ADD "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now(),
    ADD "ModifiedBy_User_Name" varchar DEFAULT "Session_GetUserName"();

-- A placement with the settings in force (its own where it overrides the group's), the group's own, and whether
-- a running execution of its application and environment uses it.
CREATE VIEW "PlanActionGroups_Extended" AS
SELECT G."DeploymentPlanActionGroup_Id" AS "PlanActionGroup_Id", G."ActionGroup_Id" AS "Plan_Id", G."DeploymentPlan_Id",
       G."DeploymentPlanActionGroup_Sequence" AS "PlanActionGroup_Sequence", P."Application_Id", P."Environment_Id", E."Environment_Name",
       G."Deployable_Id", D."Deployable_Name", G."OverridesReferenced_Indicator",
       CASE WHEN G."OverridesReferenced_Indicator" THEN G."ActionGroup_Name" ELSE AG."ActionGroup_Name" END AS "ActionGroup_Name",
       CASE WHEN G."OverridesReferenced_Indicator" THEN G."ActionGroup_Description" ELSE AG."ActionGroup_Description" END AS "ActionGroup_Description",
       CASE WHEN G."OverridesReferenced_Indicator" THEN COALESCE(G."Active_Indicator", AG."Active_Indicator") ELSE AG."Active_Indicator" END AS "Active_Indicator",
       CASE WHEN G."OverridesReferenced_Indicator" THEN G."Predicate_Configuration" ELSE AG."Predicate_Configuration" END AS "Predicate_Configuration",
       COALESCE(G."Server_Id", AG."Server_Id") AS "Server_Id", AG."Server_Variable_Name",
       G."ActionGroup_Name" AS "PlanActionGroup_ActionGroup_Name", G."ActionGroup_Description" AS "PlanActionGroup_ActionGroup_Description",
       G."Predicate_Configuration" AS "PlanActionGroup_Predicate_Configuration", G."Server_Id" AS "PlanActionGroup_Server_Id",
       AG."ActionGroup_Name" AS "Plan_ActionGroup_Name", AG."ActionGroup_Description" AS "Plan_ActionGroup_Description",
       AG."Active_Indicator" AS "Plan_Active_Indicator", AG."Predicate_Configuration" AS "Plan_Predicate_Configuration",
       AG."Server_Id" AS "Plan_Server_Id", AG."Server_Variable_Name" AS "Plan_Server_Variable_Name",
       AG."CreatedOn_Date" AS "Plan_CreatedOn_Date", AG."CreatedBy_User_Name" AS "Plan_CreatedBy_User_Name",
       AG."ModifiedOn_Date" AS "Plan_ModifiedOn_Date", AG."ModifiedBy_User_Name" AS "Plan_ModifiedBy_User_Name",
       (SELECT count(*)::integer FROM "DeploymentPlanActionGroups" L WHERE L."ActionGroup_Id" = G."ActionGroup_Id") AS "Plan_ActionGroup_Count",
       (SELECT count(*)::integer FROM "Actions" A WHERE A."ActionGroup_Id" = G."ActionGroup_Id") AS "Action_Count",
       EXISTS (SELECT 1 FROM "Executions" X
                WHERE X."Application_Id" = P."Application_Id" AND X."Environment_Id" = P."Environment_Id" AND X."ExecutionRunState_Code" = 'X') AS "InUse_Indicator"
  FROM "DeploymentPlanActionGroups" G
  JOIN "ActionGroups" AG ON AG."ActionGroup_Id" = G."ActionGroup_Id"
  JOIN "DeploymentPlans" P ON P."DeploymentPlan_Id" = G."DeploymentPlan_Id"
  LEFT JOIN "Environments" E ON E."Environment_Id" = P."Environment_Id"
  LEFT JOIN "Deployables" D ON D."Deployable_Id" = G."Deployable_Id";

-- The actions of a placement's group, as the oldest pages name their columns.
CREATE VIEW "PlanActions_Extended" AS
SELECT G."DeploymentPlanActionGroup_Id" AS "PlanActionGroup_Id", A."ActionGroup_Id" AS "Plan_Id", A."Action_Sequence", A."Server_Id",
       S."Server_Name", A."Server_Variable_Name", A."Long_Description" AS "Action_Description", A."Short_Description" AS "ActionType_Name",
       A."Action_Configuration", A."Active_Indicator", A."ResumeNextOnFailure_Indicator", A."LogFailureAsWarning_Indicator", A."Retry_Count",
       A."Target_Server_Id", A."Target_Server_Variable_Name", A."ExtensionConfiguration_Id",
       (SELECT count(*) > 1 FROM "DeploymentPlanActionGroups" L WHERE L."ActionGroup_Id" = A."ActionGroup_Id") AS "Shared_Indicator"
  FROM "Actions" A
  JOIN "DeploymentPlanActionGroups" G ON G."ActionGroup_Id" = A."ActionGroup_Id"
  LEFT JOIN "Servers" S ON S."Server_Id" = A."Server_Id";

-- Plans_GetPlanActionGroup returns two result sets: PostgresDatabaseContext runs it as a script
-- (PostgresDatabaseContext.oldplans.cs).

-- Places an action group in the application's environment (the environment's deployment plan of the application,
-- made when there is none), for the deployable or all: a new group with the settings given, or (with
-- ActionGroup_Id) a link to that group, at the end or at PlanActionGroup_Sequence. The group's id comes back in
-- ActionGroup_Id. Execution_Id is not kept: a placement belongs to no execution.
CREATE FUNCTION "Plans_CreatePlanActionGroup"("Deployable_Id" integer, "Environment_Id" integer, "Application_Id" integer,
    INOUT "ActionGroup_Id" integer, "Server_Id" integer, "Server_Variable_Name" varchar, "Active_Indicator" boolean,
    "ActionGroup_Name" varchar, "ActionGroup_Description" text, "Predicate_Configuration" text, "PlanActionGroup_Sequence" integer,
    "Execution_Id" integer)
LANGUAGE plpgsql AS $$
DECLARE
    plan_id integer;
    seq integer;
BEGIN
    SELECT P."DeploymentPlan_Id" INTO plan_id FROM "DeploymentPlans" P
     WHERE P."Application_Id" = $3 AND P."Environment_Id" = $2 ORDER BY P."DeploymentPlan_Id" LIMIT 1;
    IF plan_id IS NULL THEN
        INSERT INTO "DeploymentPlans" ("DeploymentPlan_Name", "Application_Id", "Environment_Id")
        VALUES ((SELECT E."Environment_Name" FROM "Environments" E WHERE E."Environment_Id" = $2), $3, $2)
        RETURNING "DeploymentPlans"."DeploymentPlan_Id" INTO plan_id;
    END IF;
    IF $4 IS NULL THEN
        INSERT INTO "ActionGroups" ("ActionGroup_Name", "ActionGroup_Description", "Server_Id", "Server_Variable_Name", "Active_Indicator",
            "Predicate_Configuration")
        VALUES ($8, $9, $5, $6, COALESCE($7, TRUE), $10)
        RETURNING "ActionGroups"."ActionGroup_Id" INTO "ActionGroup_Id";
    END IF;
    seq := (SELECT COALESCE(max(G."DeploymentPlanActionGroup_Sequence"), 0) + 1 FROM "DeploymentPlanActionGroups" G WHERE G."DeploymentPlan_Id" = plan_id);
    IF $11 IS NOT NULL AND $11 < seq THEN
        seq := $11;
        UPDATE "DeploymentPlanActionGroups" G SET "DeploymentPlanActionGroup_Sequence" = G."DeploymentPlanActionGroup_Sequence" + 1
         WHERE G."DeploymentPlan_Id" = plan_id AND G."DeploymentPlanActionGroup_Sequence" >= seq;
    END IF;
    INSERT INTO "DeploymentPlanActionGroups" ("DeploymentPlan_Id", "ActionGroup_Id", "DeploymentPlanActionGroup_Sequence", "Deployable_Id")
    VALUES (plan_id, "ActionGroup_Id", seq, $1);
END
$$;

-- Moves a placement to the end of its application's deployment plan for another environment (made when there is none).
CREATE PROCEDURE "Plans_ChangeActionGroupEnvironment"("PlanActionGroup_Id" integer, "Environment_Id" integer)
LANGUAGE plpgsql AS $$
DECLARE
    app_id integer := (SELECT P."Application_Id" FROM "DeploymentPlanActionGroups" G JOIN "DeploymentPlans" P ON P."DeploymentPlan_Id" = G."DeploymentPlan_Id"
                        WHERE G."DeploymentPlanActionGroup_Id" = $1);
    plan_id integer;
BEGIN
    SELECT P."DeploymentPlan_Id" INTO plan_id FROM "DeploymentPlans" P
     WHERE P."Application_Id" = app_id AND P."Environment_Id" = $2 ORDER BY P."DeploymentPlan_Id" LIMIT 1;
    IF plan_id IS NULL THEN
        INSERT INTO "DeploymentPlans" ("DeploymentPlan_Name", "Application_Id", "Environment_Id")
        VALUES ((SELECT E."Environment_Name" FROM "Environments" E WHERE E."Environment_Id" = $2), app_id, $2)
        RETURNING "DeploymentPlans"."DeploymentPlan_Id" INTO plan_id;
    END IF;
    CALL "Plans_ChangeActionGroupDeploymentPlan"($1, plan_id);
END
$$;

-- Saves the settings of an action group itself, which its placements that do not override them show.
CREATE PROCEDURE "Plans_UpdateActionGroup"("Plan_Id" integer, "Active_Indicator" boolean, "ActionGroup_Name" varchar,
    "ActionGroup_Description" text, "Predicate_Configuration" text)
LANGUAGE sql AS $$
    UPDATE "ActionGroups"
       SET "Active_Indicator" = COALESCE($2, TRUE), "ActionGroup_Name" = $3, "ActionGroup_Description" = $4, "Predicate_Configuration" = $5,
           "ModifiedOn_Date" = now(), "ModifiedBy_User_Name" = "Session_GetUserName"()
     WHERE "ActionGroup_Id" = $1;
$$;

-- Saves a placement: its server and deployable, and whether it overrides its group's settings (with the ones given).
CREATE PROCEDURE "Plans_UpdatePlanActionGroup"("PlanActionGroup_Id" integer, "OverridesReferenced_Indicator" boolean,
    "Active_Indicator" boolean, "ActionGroup_Name" varchar, "ActionGroup_Description" text, "Predicate_Configuration" text,
    "Server_Id" integer, "Deployable_Id" integer)
LANGUAGE sql AS $$
    UPDATE "DeploymentPlanActionGroups"
       SET "OverridesReferenced_Indicator" = COALESCE($2, FALSE), "Active_Indicator" = $3, "ActionGroup_Name" = $4,
           "ActionGroup_Description" = $5, "Predicate_Configuration" = $6, "Server_Id" = $7, "Deployable_Id" = $8
     WHERE "DeploymentPlanActionGroup_Id" = $1;
$$;

-- Removes a placement; its group goes too when no other placement links it.
CREATE PROCEDURE "Plans_DeletePlanActionGroup"("PlanActionGroup_Id" integer)
LANGUAGE plpgsql AS $$
DECLARE
    group_id integer := (SELECT "ActionGroup_Id" FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlanActionGroup_Id" = $1);
BEGIN
    DELETE FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlanActionGroup_Id" = $1;
    DELETE FROM "ActionGroups" G
     WHERE G."ActionGroup_Id" = group_id AND NOT EXISTS (SELECT 1 FROM "DeploymentPlanActionGroups" L WHERE L."ActionGroup_Id" = group_id);
END
$$;

-- Removes an action from a placement's group; the actions after it close up.
CREATE PROCEDURE "Plans_DeleteAction"("PlanActionGroup_Id" integer, "Action_Sequence" integer)
LANGUAGE plpgsql AS $$
DECLARE
    group_id integer := (SELECT "ActionGroup_Id" FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlanActionGroup_Id" = $1);
BEGIN
    DELETE FROM "Actions" A WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" = $2;
    UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" + 1 WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" > $2;
    UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" < 0;
END
$$;

-- The placements with their actions (a placement with none comes once, with no action), as the plans overview lists them.
CREATE VIEW "Plans_InApplications" AS
SELECT G."PlanActionGroup_Id", G."PlanActionGroup_Sequence", G."Application_Id", G."Environment_Id", G."Deployable_Id",
       G."Plan_Id" AS "ActionGroup_Id", G."ActionGroup_Name", G."ActionGroup_Description", G."Deployable_Name", G."Predicate_Configuration",
       G."Active_Indicator" AS "PlanActionGroup_Active_Indicator", G."OverridesReferenced_Indicator", G."Plan_ActionGroup_Count" > 1 AS "Shared_Indicator",
       COALESCE(A."Server_Id", G."Server_Id") AS "Server_Id", COALESCE(S."Server_Name", GS."Server_Name") AS "Server_Name",
       COALESCE(A."Server_Variable_Name", G."Server_Variable_Name") AS "Server_Variable_Name",
       CASE WHEN COALESCE(S."ServerType_Code", GS."ServerType_Code") = 'G' THEN 'Y' ELSE 'N' END AS "ServerGroup_Indicator",
       A."Action_Sequence", A."Long_Description" AS "Action_Description", A."Short_Description" AS "ActionType_Name",
       COALESCE(A."Active_Indicator", G."Active_Indicator") AS "Active_Indicator", A."Target_Server_Id", T."Server_Name" AS "Target_Server_Name",
       A."Target_Server_Variable_Name", CASE WHEN T."ServerType_Code" = 'G' THEN 'Y' ELSE 'N' END AS "Target_ServerGroup_Indicator"
  FROM "PlanActionGroups_Extended" G
  LEFT JOIN "Actions" A ON A."ActionGroup_Id" = G."Plan_Id"
  LEFT JOIN "Servers" S ON S."Server_Id" = A."Server_Id"
  LEFT JOIN "Servers" GS ON GS."Server_Id" = G."Server_Id"
  LEFT JOIN "Servers" T ON T."Server_Id" = A."Target_Server_Id";

-- The placements of an application (in an environment, for a deployable, when given) in order, with their actions.
CREATE FUNCTION "Plans_GetPlansInApplications"("Application_Id" integer, "Environment_Id" integer, "Deployable_Id" integer)
RETURNS SETOF "Plans_InApplications"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Plans_InApplications" P
     WHERE P."Application_Id" = $1 AND ($2 IS NULL OR P."Environment_Id" = $2) AND ($3 IS NULL OR P."Deployable_Id" = $3)
     ORDER BY P."Environment_Id", P."PlanActionGroup_Sequence", P."Action_Sequence"
$$;
