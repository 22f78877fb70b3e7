-- The older deployment plans that the legacy plan pages and the plan editor edit: a plan is a sequence of
-- action groups; an action group (its server, predicate and actions) may be linked into several plans, or
-- copied. A plan of an application (and environment) is the application's; one with neither is global.
CREATE TABLE "DeploymentPlans" (
    "DeploymentPlan_Id" serial PRIMARY KEY,
    "DeploymentPlan_Name" varchar,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE SET NULL,
    "OtterScript_Bytes" bytea,
    "AllowLocalChanges_Indicator" boolean NOT NULL DEFAULT FALSE
);

CREATE TABLE "ActionGroups" (
    "ActionGroup_Id" serial PRIMARY KEY,
    "ActionGroup_Name" varchar,
    "ActionGroup_Description" text,
    "Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    "Server_Variable_Name" varchar,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "Parallel_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Iterate_Servers_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Iterate_Deployables_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Predicate_Configuration" text
);

CREATE TABLE "DeploymentPlanActionGroups" (
    "DeploymentPlanActionGroup_Id" serial PRIMARY KEY,
    "DeploymentPlan_Id" integer NOT NULL REFERENCES "DeploymentPlans" ON DELETE CASCADE,
    "ActionGroup_Id" integer NOT NULL REFERENCES "ActionGroups" ON DELETE CASCADE,
    "DeploymentPlanActionGroup_Sequence" integer NOT NULL,
    "OnFailure_Continue_Indicator" boolean NOT NULL DEFAULT FALSE,
    "OnSuccess_DeploymentPlanActionGroup_Id" integer REFERENCES "DeploymentPlanActionGroups" ON DELETE SET NULL,
    "OnFailure_DeploymentPlanActionGroup_Id" integer REFERENCES "DeploymentPlanActionGroups" ON DELETE SET NULL
);

CREATE TABLE "Actions" (
    "ActionGroup_Id" integer NOT NULL REFERENCES "ActionGroups" ON DELETE CASCADE,
    "Action_Sequence" integer NOT NULL,
    "Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    "Server_Variable_Name" varchar,
    "Short_Description" varchar,
    "Long_Description" text,
    "Action_Configuration" text,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "ResumeNextOnFailure_Indicator" boolean NOT NULL DEFAULT FALSE,
    "LogFailureAsWarning_Indicator" boolean NOT NULL DEFAULT FALSE,
    "Retry_Count" integer,
    "Target_Server_Id" integer REFERENCES "Servers" ON DELETE SET NULL,
    "Target_Server_Variable_Name" varchar,
    "ExtensionConfiguration_Id" integer,
    PRIMARY KEY ("ActionGroup_Id", "Action_Sequence")
);

CREATE VIEW "DeploymentPlanActionGroups_Extended" AS
SELECT DPAG."DeploymentPlanActionGroup_Id", DPAG."DeploymentPlan_Id", DPAG."ActionGroup_Id", DPAG."DeploymentPlanActionGroup_Sequence",
       DPAG."OnFailure_Continue_Indicator", AG."ActionGroup_Name", AG."ActionGroup_Description", AG."Active_Indicator",
       AG."Parallel_Indicator", AG."Iterate_Servers_Indicator", AG."Iterate_Deployables_Indicator", AG."Predicate_Configuration",
       AG."Server_Id", S."Server_Name", S."ServerType_Code", AG."Server_Variable_Name", NULL::varchar AS "Deployable_Name",
       DP."Application_Id" AS "Referenced_Application_Id", A."Application_Name" AS "Referenced_Application_Name",
       (SELECT count(*)::integer FROM "DeploymentPlanActionGroups" L WHERE L."ActionGroup_Id" = DPAG."ActionGroup_Id") AS "DeploymentPlanActionGroup_Count",
       DPAG."OnSuccess_DeploymentPlanActionGroup_Id", OS."DeploymentPlanActionGroup_Sequence" AS "OnSuccess_DeploymentPlanActionGroup_Sequence",
       OSG."ActionGroup_Name" AS "OnSuccess_DeploymentPlanActionGroup_Name",
       DPAG."OnFailure_DeploymentPlanActionGroup_Id", OFL."DeploymentPlanActionGroup_Sequence" AS "OnFailure_DeploymentPlanActionGroup_Sequence",
       OFG."ActionGroup_Name" AS "OnFailure_DeploymentPlanActionGroup_Name"
  FROM "DeploymentPlanActionGroups" DPAG
  JOIN "ActionGroups" AG ON AG."ActionGroup_Id" = DPAG."ActionGroup_Id"
  JOIN "DeploymentPlans" DP ON DP."DeploymentPlan_Id" = DPAG."DeploymentPlan_Id"
  LEFT JOIN "Applications" A ON A."Application_Id" = DP."Application_Id"
  LEFT JOIN "Servers" S ON S."Server_Id" = AG."Server_Id"
  LEFT JOIN "DeploymentPlanActionGroups" OS ON OS."DeploymentPlanActionGroup_Id" = DPAG."OnSuccess_DeploymentPlanActionGroup_Id"
  LEFT JOIN "ActionGroups" OSG ON OSG."ActionGroup_Id" = OS."ActionGroup_Id"
  LEFT JOIN "DeploymentPlanActionGroups" OFL ON OFL."DeploymentPlanActionGroup_Id" = DPAG."OnFailure_DeploymentPlanActionGroup_Id"
  LEFT JOIN "ActionGroups" OFG ON OFG."ActionGroup_Id" = OFL."ActionGroup_Id";

CREATE VIEW "ActionGroupActions_Extended" AS
SELECT AC.*, S."Server_Name", S."ServerType_Code", T."Server_Name" AS "Target_Server_Name", T."ServerType_Code" AS "Target_ServerType_Code"
  FROM "Actions" AC
  LEFT JOIN "Servers" S ON S."Server_Id" = AC."Server_Id"
  LEFT JOIN "Servers" T ON T."Server_Id" = AC."Target_Server_Id";

-- The applications' uses of the deployment plans: a plan of an application, in its environment (if any).
CREATE VIEW "ApplicationDeploymentPlans" AS
SELECT DP."Application_Id", A."Application_Name", DP."DeploymentPlan_Id", DP."DeploymentPlan_Name", DP."Environment_Id", E."Environment_Name",
       NULL::integer AS "Workflow_Id", NULL::varchar AS "Workflow_Name", NULL::integer AS "Workflow_Step_Sequence"
  FROM "DeploymentPlans" DP
  JOIN "Applications" A ON A."Application_Id" = DP."Application_Id"
  LEFT JOIN "Environments" E ON E."Environment_Id" = DP."Environment_Id";

-- Plans_GetDeploymentPlans, Plans_GetDeploymentPlan and Plans_GetDeploymentPlanActionGroup return several
-- result sets: PostgresDatabaseContext runs them as scripts (PostgresDatabaseContext.Plans.cs).

-- A new deployment plan (of an application and environment when given), or a renamed one with new OtterScript;
-- the plan's id comes back in DeploymentPlan_Id.
CREATE FUNCTION "Plans_CreateOrUpdateDeploymentPlan"(INOUT "DeploymentPlan_Id" integer, "DeploymentPlan_Name" varchar,
    "OtterScript_Bytes" bytea, "Application_Id" integer DEFAULT NULL, "AllowLocalChanges_Indicator" boolean DEFAULT NULL,
    "Environment_Id" integer DEFAULT NULL)
LANGUAGE plpgsql AS $$
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "DeploymentPlans" ("DeploymentPlan_Name", "OtterScript_Bytes", "Application_Id", "AllowLocalChanges_Indicator", "Environment_Id")
        VALUES ($2, $3, $4, COALESCE($5, FALSE), $6)
        RETURNING "DeploymentPlans"."DeploymentPlan_Id" INTO "DeploymentPlan_Id";
    ELSE
        UPDATE "DeploymentPlans" P
           SET "DeploymentPlan_Name" = $2, "OtterScript_Bytes" = COALESCE($3, P."OtterScript_Bytes"),
               "AllowLocalChanges_Indicator" = COALESCE($5, P."AllowLocalChanges_Indicator"), "Environment_Id" = COALESCE($6, P."Environment_Id")
         WHERE P."DeploymentPlan_Id" = $1;
    END IF;
END
$$;

CREATE PROCEDURE "Plans_DeleteDeploymentPlan"("DeploymentPlan_Id" integer)
LANGUAGE sql AS $$
    DELETE FROM "ActionGroups" G
     WHERE G."ActionGroup_Id" IN (SELECT "ActionGroup_Id" FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlan_Id" = $1)
       AND NOT EXISTS (SELECT 1 FROM "DeploymentPlanActionGroups" L WHERE L."ActionGroup_Id" = G."ActionGroup_Id" AND L."DeploymentPlan_Id" <> $1);
    DELETE FROM "DeploymentPlans" WHERE "DeploymentPlan_Id" = $1;
$$;

-- Adds an action group at the end of a deployment plan: a new group with the properties given, or (with
-- ActionGroup_Id) a link to that group. The plan's new action group id comes back in DeploymentPlanActionGroup_Id.
CREATE FUNCTION "Plans_CreateDeploymentPlanActionGroup"("DeploymentPlan_Id" integer, "ActionGroup_Id" integer,
    "ActionGroup_Name" varchar, "ActionGroup_Description" text, "Server_Id" integer, "Server_Variable_Name" varchar,
    "Active_Indicator" boolean, "Parallel_Indicator" boolean, "Iterate_Servers_Indicator" boolean,
    "Iterate_Deployables_Indicator" boolean, "Predicate_Configuration" text, INOUT "DeploymentPlanActionGroup_Id" integer)
LANGUAGE plpgsql AS $$
DECLARE
    group_id integer := $2;
BEGIN
    IF group_id IS NULL THEN
        INSERT INTO "ActionGroups" ("ActionGroup_Name", "ActionGroup_Description", "Server_Id", "Server_Variable_Name", "Active_Indicator",
            "Parallel_Indicator", "Iterate_Servers_Indicator", "Iterate_Deployables_Indicator", "Predicate_Configuration")
        VALUES ($3, $4, $5, $6, COALESCE($7, TRUE), COALESCE($8, FALSE), COALESCE($9, FALSE), COALESCE($10, FALSE), $11)
        RETURNING "ActionGroups"."ActionGroup_Id" INTO group_id;
    END IF;
    INSERT INTO "DeploymentPlanActionGroups" ("DeploymentPlan_Id", "ActionGroup_Id", "DeploymentPlanActionGroup_Sequence")
    VALUES ($1, group_id, (SELECT COALESCE(max(G."DeploymentPlanActionGroup_Sequence"), 0) + 1
                             FROM "DeploymentPlanActionGroups" G WHERE G."DeploymentPlan_Id" = $1))
    RETURNING "DeploymentPlanActionGroups"."DeploymentPlanActionGroup_Id" INTO "DeploymentPlanActionGroup_Id";
END
$$;

-- Moves an action group of a plan to another place (1 is first); the groups between shift by one.
CREATE PROCEDURE "Plans_ResequenceActionGroup"("PlanActionGroup_Id" integer, "PlanActionGroup_Sequence" integer)
LANGUAGE plpgsql AS $$
DECLARE
    plan_id integer;
    old_seq integer;
BEGIN
    SELECT "DeploymentPlan_Id", "DeploymentPlanActionGroup_Sequence" INTO plan_id, old_seq
      FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlanActionGroup_Id" = $1;
    UPDATE "DeploymentPlanActionGroups"
       SET "DeploymentPlanActionGroup_Sequence" = "DeploymentPlanActionGroup_Sequence" + CASE WHEN $2 < old_seq THEN 1 ELSE -1 END
     WHERE "DeploymentPlan_Id" = plan_id AND "DeploymentPlanActionGroup_Id" <> $1
       AND "DeploymentPlanActionGroup_Sequence" BETWEEN least($2, old_seq) AND greatest($2, old_seq);
    UPDATE "DeploymentPlanActionGroups" SET "DeploymentPlanActionGroup_Sequence" = $2 WHERE "DeploymentPlanActionGroup_Id" = $1;
END
$$;

-- Moves an action of a plan's action group to another place in the group; the actions between shift by one.
CREATE PROCEDURE "Plans_ResequenceAction"("PlanActionGroup_Id" integer, "Action_Sequence" integer, "New_Action_Sequence" integer)
LANGUAGE plpgsql AS $$
DECLARE
    group_id integer := (SELECT "ActionGroup_Id" FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlanActionGroup_Id" = $1);
BEGIN
    IF $2 = $3 THEN
        RETURN;
    END IF;
    -- the moved action waits at 0 while the others shift (through negative numbers, as the key is unique)
    UPDATE "Actions" A SET "Action_Sequence" = 0 WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" = $2;
    IF $3 < $2 THEN
        UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" - 1
         WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" BETWEEN $3 AND $2;
    ELSE
        UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" + 1
         WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" BETWEEN $2 AND $3;
    END IF;
    UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" < 0;
    UPDATE "Actions" A SET "Action_Sequence" = $3 WHERE A."ActionGroup_Id" = group_id AND A."Action_Sequence" = 0;
END
$$;

-- Moves an action from one plan action group to a place in another; the actions after it close up, those
-- at and after the new place move down.
CREATE PROCEDURE "Plans_ChangeActionGroup"("PlanActionGroup_Id" integer, "Action_Sequence" integer,
    "New_PlanActionGroup_Id" integer, "New_Action_Sequence" integer)
LANGUAGE plpgsql AS $$
DECLARE
    source_id integer := (SELECT "ActionGroup_Id" FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlanActionGroup_Id" = $1);
    target_id integer := (SELECT "ActionGroup_Id" FROM "DeploymentPlanActionGroups" WHERE "DeploymentPlanActionGroup_Id" = $3);
    target_seq integer;
BEGIN
    target_seq := LEAST(COALESCE($4, 2147483647), (SELECT COALESCE(max(T."Action_Sequence"), 0) + 1 FROM "Actions" T WHERE T."ActionGroup_Id" = target_id));
    UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" - 1 WHERE A."ActionGroup_Id" = target_id AND A."Action_Sequence" >= target_seq;
    UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" WHERE A."ActionGroup_Id" = target_id AND A."Action_Sequence" < 0;
    UPDATE "Actions" A SET "ActionGroup_Id" = target_id, "Action_Sequence" = target_seq WHERE A."ActionGroup_Id" = source_id AND A."Action_Sequence" = $2;
    UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" + 1 WHERE A."ActionGroup_Id" = source_id AND A."Action_Sequence" > $2;
    UPDATE "Actions" A SET "Action_Sequence" = -A."Action_Sequence" WHERE A."ActionGroup_Id" = source_id AND A."Action_Sequence" < 0;
END
$$;

-- Moves a plan's action group to the end of another deployment plan.
CREATE PROCEDURE "Plans_ChangeActionGroupDeploymentPlan"("PlanActionGroup_Id" integer, "DeploymentPlan_Id" integer)
LANGUAGE sql AS $$
    UPDATE "DeploymentPlanActionGroups"
       SET "DeploymentPlan_Id" = $2,
           "DeploymentPlanActionGroup_Sequence" = (SELECT COALESCE(max(G."DeploymentPlanActionGroup_Sequence"), 0) + 1
                                                     FROM "DeploymentPlanActionGroups" G WHERE G."DeploymentPlan_Id" = $2)
     WHERE "DeploymentPlanActionGroup_Id" = $1;
$$;

-- An action of an action group.
CREATE FUNCTION "Plans_GetAction"("ActionGroup_Id" integer, "Action_Sequence" integer) RETURNS SETOF "ActionGroupActions_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ActionGroupActions_Extended" WHERE "ActionGroup_Id" = $1 AND "Action_Sequence" = $2
$$;

-- Adds an action to the end of an action group (no Action_Sequence) or updates the action at Action_Sequence;
-- the action's sequence comes back in Action_Sequence. ActionType_Name is the action's short description.
CREATE FUNCTION "Plans_CreateOrUpdateAction"("ActionGroup_Id" integer, INOUT "Action_Sequence" integer, "Server_Id" integer,
    "Server_Variable_Name" varchar, "Action_Description" text, "ResumeNextOnFailure_Indicator" boolean, "Action_Configuration" text,
    "ActionType_Name" varchar, "Active_Indicator" boolean, "Retry_Count" integer, "LogFailureAsWarning_Indicator" boolean,
    "Target_Server_Id" integer, "Target_Server_Variable_Name" varchar, "ExtensionConfiguration_Id" integer)
LANGUAGE plpgsql AS $$
BEGIN
    IF $2 IS NULL THEN
        INSERT INTO "Actions" ("ActionGroup_Id", "Action_Sequence", "Server_Id", "Server_Variable_Name", "Long_Description",
            "ResumeNextOnFailure_Indicator", "Action_Configuration", "Short_Description", "Active_Indicator", "Retry_Count",
            "LogFailureAsWarning_Indicator", "Target_Server_Id", "Target_Server_Variable_Name", "ExtensionConfiguration_Id")
        VALUES ($1, (SELECT COALESCE(max(A."Action_Sequence"), 0) + 1 FROM "Actions" A WHERE A."ActionGroup_Id" = $1), $3, $4, $5,
            COALESCE($6, FALSE), $7, $8, COALESCE($9, TRUE), $10, COALESCE($11, FALSE), $12, $13, $14)
        RETURNING "Actions"."Action_Sequence" INTO "Action_Sequence";
    ELSE
        UPDATE "Actions" A
           SET "Server_Id" = $3, "Server_Variable_Name" = $4, "Long_Description" = $5, "ResumeNextOnFailure_Indicator" = COALESCE($6, FALSE),
               "Action_Configuration" = $7, "Short_Description" = $8, "Active_Indicator" = COALESCE($9, TRUE), "Retry_Count" = $10,
               "LogFailureAsWarning_Indicator" = COALESCE($11, FALSE), "Target_Server_Id" = $12, "Target_Server_Variable_Name" = $13,
               "ExtensionConfiguration_Id" = $14
         WHERE A."ActionGroup_Id" = $1 AND A."Action_Sequence" = $2;
    END IF;
END
$$;

-- The action types the plans' actions have, most used first: the type is the root element of the action's
-- configuration and its Assembly attribute ("Type,Assembly").
CREATE FUNCTION "Plans_GetMostCommonActions"("Action_Count" integer)
RETURNS TABLE ("Action_Type" varchar, "Action_Count" integer)
LANGUAGE sql STABLE AS $$
    SELECT T."Action_Type", count(*)::integer
      FROM (SELECT ((xpath('name(/*)', A."Action_Configuration"::xml))[1]::text || ','
                    || (xpath('/*/@Assembly', A."Action_Configuration"::xml))[1]::text)::varchar AS "Action_Type"
              FROM "Actions" A
             WHERE A."Action_Configuration" IS NOT NULL AND A."Action_Configuration" <> '') T
     WHERE T."Action_Type" IS NOT NULL
     GROUP BY T."Action_Type"
     ORDER BY count(*) DESC, T."Action_Type"
     LIMIT $1
$$;

-- The plans of a type that an application sees (its own and the global ones); with no application, the global ones.
CREATE FUNCTION "Plans_GetPlans"("Application_Id" integer, "PlanType_Code" char) RETURNS SETOF "Plans_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Plans_Extended" P
     WHERE (P."Application_Id" IS NULL OR P."Application_Id" = $1) AND P."PlanType_Code" = $2
     ORDER BY P."Plan_Name"
$$;

-- The deployables (at most Deployable_Count) whose name or whose application's name starts with the text, as
-- the action group page's deployable picker searches them.
CREATE FUNCTION "Applications_FindDeployables"("Search_Text" varchar, "Deployable_Count" integer) RETURNS SETOF "Deployables_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Deployables_Extended" D
     WHERE D."Deployable_Name" ILIKE replace(replace(replace($1, '\', '\\'), '%', '\%'), '_', '\_') || '%'
        OR D."Application_Name" ILIKE replace(replace(replace($1, '\', '\\'), '%', '\%'), '_', '\_') || '%'
     ORDER BY D."Application_Name", D."Deployable_Name"
     LIMIT $2
$$;
