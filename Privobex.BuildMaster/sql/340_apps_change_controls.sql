-- Change controls (the older application pages under /change-controls): a named task of a release that a
-- responsible user or group performs once in each of its environments, with the history of performances.
CREATE TABLE "ChangeControls" (
    "ChangeControl_Id" serial PRIMARY KEY,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Release_Number" varchar,
    "ChangeControl_Name" varchar NOT NULL,
    "Group_Name" varchar,
    "Description_Text" text,
    "Principal_Name" varchar,
    "PrincipalType_Code" char(1),
    "PerformanceType_Code" char(1) NOT NULL DEFAULT 'E',
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "CreatedBy_User_Name" varchar,
    "CreatedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "ChangeControlEnvironments" (
    "ChangeControl_Id" integer NOT NULL REFERENCES "ChangeControls" ON DELETE CASCADE,
    "Environment_Id" integer NOT NULL REFERENCES "Environments" ON DELETE CASCADE,
    PRIMARY KEY ("ChangeControl_Id", "Environment_Id")
);

CREATE TABLE "ChangeControlPerformances" (
    "ChangeControlPerformance_Id" serial PRIMARY KEY,
    "ChangeControl_Id" integer NOT NULL REFERENCES "ChangeControls" ON DELETE CASCADE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE SET NULL,
    "PerformedBy_User_Name" varchar,
    "Performed_Date" timestamptz NOT NULL DEFAULT now(),
    "Notes_Text" text
);

CREATE VIEW "ChangeControls_Extended" AS
SELECT C.*, A."Application_Name", R."Release_Id", R."Release_Name"
  FROM "ChangeControls" C
  JOIN "Applications" A ON A."Application_Id" = C."Application_Id"
  LEFT JOIN "Releases" R ON R."Application_Id" = C."Application_Id" AND R."Release_Number" = C."Release_Number";

CREATE VIEW "ChangeControlEnvironments_Extended" AS
SELECT CE."ChangeControl_Id", CE."Environment_Id", E."Environment_Name"
  FROM "ChangeControlEnvironments" CE
  JOIN "Environments" E ON E."Environment_Id" = CE."Environment_Id";

CREATE VIEW "ChangeControlPerformances_Extended" AS
SELECT P.*, C."Application_Id", C."Release_Number", C."ChangeControl_Name", E."Environment_Name"
  FROM "ChangeControlPerformances" P
  JOIN "ChangeControls" C ON C."ChangeControl_Id" = P."ChangeControl_Id"
  LEFT JOIN "Environments" E ON E."Environment_Id" = P."Environment_Id";

-- The change controls of an application (all applications when null), of a release when given, active or
-- not as asked (both when null), of a responsible principal when given.
CREATE FUNCTION "ChangeControls_GetChangeControls"("Application_Id" integer, "Release_Number" varchar,
    "Active_Indicator" boolean, "Principal_Name" varchar) RETURNS SETOF "ChangeControls_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ChangeControls_Extended" C
     WHERE ($1 IS NULL OR C."Application_Id" = $1) AND ($2 IS NULL OR C."Release_Number" = $2)
       AND ($3 IS NULL OR C."Active_Indicator" = $3) AND ($4 IS NULL OR C."Principal_Name" = $4)
     ORDER BY C."ChangeControl_Name"
$$;

-- The performances, newest first; with LatestOnly_Indicator, only the newest of each change control in
-- each environment.
CREATE FUNCTION "ChangeControls_GetChangeControlPerformances"("Application_Id" integer, "ChangeControl_Id" integer,
    "Environment_Id" integer, "LatestOnly_Indicator" boolean, "Release_Number" varchar, "Performance_Count" integer)
RETURNS SETOF "ChangeControlPerformances_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ChangeControlPerformances_Extended" P
     WHERE ($1 IS NULL OR P."Application_Id" = $1) AND ($2 IS NULL OR P."ChangeControl_Id" = $2)
       AND ($3 IS NULL OR P."Environment_Id" = $3) AND ($5 IS NULL OR P."Release_Number" = $5)
       AND (NOT COALESCE($4, FALSE) OR NOT EXISTS (
            SELECT 1 FROM "ChangeControlPerformances" N
             WHERE N."ChangeControl_Id" = P."ChangeControl_Id" AND N."Environment_Id" IS NOT DISTINCT FROM P."Environment_Id"
               AND N."ChangeControlPerformance_Id" > P."ChangeControlPerformance_Id"))
     ORDER BY P."Performed_Date" DESC, P."ChangeControlPerformance_Id" DESC
     LIMIT $6
$$;

-- Creates a change control (no id) or updates one, and sets its environments to the ids of the
-- comma-separated list.
CREATE FUNCTION "ChangeControls_CreateOrUpdateChangeControl"(INOUT "ChangeControl_Id" integer, "ChangeControl_Name" varchar,
    "Application_Id" integer, "Release_Number" varchar, "Group_Name" varchar, "Description_Text" text, "Principal_Name" varchar,
    "PrincipalType_Code" char, "PerformanceType_Code" char, "Active_Indicator" boolean, "Environment_Ids_Csv" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF "ChangeControl_Id" IS NULL THEN
        INSERT INTO "ChangeControls" ("Application_Id", "Release_Number", "ChangeControl_Name", "Group_Name", "Description_Text",
            "Principal_Name", "PrincipalType_Code", "PerformanceType_Code", "Active_Indicator", "CreatedBy_User_Name", "ModifiedBy_User_Name")
        VALUES ($3, $4, $2, $5, $6, $7, $8, COALESCE($9, 'E'), COALESCE($10, TRUE), "Session_GetUserName"(), "Session_GetUserName"())
        RETURNING "ChangeControls"."ChangeControl_Id" INTO "ChangeControl_Id";
    ELSE
        UPDATE "ChangeControls" C
           SET "Release_Number" = $4, "ChangeControl_Name" = $2, "Group_Name" = $5, "Description_Text" = $6,
               "Principal_Name" = $7, "PrincipalType_Code" = $8, "PerformanceType_Code" = COALESCE($9, C."PerformanceType_Code"),
               "Active_Indicator" = COALESCE($10, C."Active_Indicator"),
               "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
         WHERE C."ChangeControl_Id" = $1;
        DELETE FROM "ChangeControlEnvironments" CE WHERE CE."ChangeControl_Id" = $1;
    END IF;
    INSERT INTO "ChangeControlEnvironments" ("ChangeControl_Id", "Environment_Id")
    SELECT DISTINCT "ChangeControl_Id", trim(V)::integer
      FROM unnest(string_to_array(COALESCE($11, ''), ',')) AS V
     WHERE trim(V) <> '';
END $$;

CREATE PROCEDURE "ChangeControls_DeleteChangeControl"("ChangeControl_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ChangeControls" C WHERE C."ChangeControl_Id" = $1 $$;

-- Records that the current user performed the change control in the environment.
CREATE PROCEDURE "ChangeControls_PerformChangeControl"("ChangeControl_Id" integer, "Environment_Id" integer, "Notes_Text" text)
LANGUAGE sql AS $$
    INSERT INTO "ChangeControlPerformances" ("ChangeControl_Id", "Environment_Id", "PerformedBy_User_Name", "Notes_Text")
    VALUES ($1, $2, "Session_GetUserName"(), $3)
$$;
