-- The versions of the plans and modules of the Plans table that the plan version pages list and compare:
-- each new plan and each change of its bytes is kept as the next version, with who saved it and when.

CREATE TABLE "PlanVersions" (
    "Plan_Id" integer NOT NULL REFERENCES "Plans" ON DELETE CASCADE,
    "PlanVersion_Id" integer NOT NULL,
    "Plan_Bytes" bytea NOT NULL,
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now(),
    PRIMARY KEY ("Plan_Id", "PlanVersion_Id")
);

CREATE FUNCTION "Plans_AddPlanVersion"() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    IF TG_OP = 'INSERT' OR NEW."Plan_Bytes" IS DISTINCT FROM OLD."Plan_Bytes" THEN
        INSERT INTO "PlanVersions" ("Plan_Id", "PlanVersion_Id", "Plan_Bytes", "ModifiedBy_User_Name")
        SELECT NEW."Plan_Id", COALESCE(max(V."PlanVersion_Id"), 0) + 1, NEW."Plan_Bytes", "Session_GetUserName"()
          FROM "PlanVersions" V WHERE V."Plan_Id" = NEW."Plan_Id";
    END IF;
    RETURN NEW;
END $$;

CREATE TRIGGER "Plans_AddPlanVersion" AFTER INSERT OR UPDATE ON "Plans"
    FOR EACH ROW EXECUTE FUNCTION "Plans_AddPlanVersion"();

-- A plan with its latest version: the version's number, who saved it and when.
CREATE OR REPLACE VIEW "Plans_Extended" AS
SELECT P.*, A."Application_Name", E."Environment_Name", V."PlanVersion_Id", V."ModifiedBy_User_Name", V."ModifiedOn_Date"
  FROM "Plans" P
  LEFT JOIN "Applications" A ON A."Application_Id" = P."Application_Id"
  LEFT JOIN "Environments" E ON E."Environment_Id" = P."Environment_Id"
  LEFT JOIN LATERAL (SELECT * FROM "PlanVersions" L WHERE L."Plan_Id" = P."Plan_Id" ORDER BY L."PlanVersion_Id" DESC LIMIT 1) V ON TRUE;

-- The versions of a plan, newest first; at most Version_Count of them when it is given.
CREATE FUNCTION "Plans_GetPlanVersions"("Plan_Id" integer, "Version_Count" integer) RETURNS SETOF "PlanVersions"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "PlanVersions" V WHERE V."Plan_Id" = $1 ORDER BY V."PlanVersion_Id" DESC LIMIT $2
$$;

CREATE FUNCTION "Plans_GetPlanVersion"("Plan_Id" integer, "PlanVersion_Id" integer) RETURNS SETOF "PlanVersions"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "PlanVersions" V WHERE V."Plan_Id" = $1 AND V."PlanVersion_Id" = $2
$$;

-- The plans of an application (of every type when none is given), and the global ones when IncludeGlobal_Indicator
-- is Y; with no application, the global ones alone.
CREATE FUNCTION "Plans_GetAllPlans"("Application_Id" integer, "PlanType_Code" char, "IncludeGlobal_Indicator" boolean)
RETURNS SETOF "Plans_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Plans_Extended" P
     WHERE (P."Application_Id" = $1 OR ($3 AND P."Application_Id" IS NULL))
       AND ($2 IS NULL OR P."PlanType_Code" = $2)
     ORDER BY P."Plan_Name"
$$;
