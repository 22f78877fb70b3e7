-- Calendars: saved calendars and their views, and what they show in a date window (deployments,
-- release target dates, scheduled promotions).

CREATE TABLE "Calendars" (
    "Calendar_Id" serial PRIMARY KEY,
    "Calendar_Name" varchar NOT NULL,
    "CalendarType_Code" char(1),
    "Principal_Name" varchar,
    "Calendar_Configuration" xml,
    "ModifiedBy_User_Name" varchar,
    "ModifiedOn_Date" timestamptz
);

CREATE TABLE "CalendarViews" (
    "CalendarView_Id" serial PRIMARY KEY,
    "Calendar_Id" integer REFERENCES "Calendars" ON DELETE CASCADE,
    "CalendarView_Configuration" xml
);

CREATE VIEW "Calendars26" AS
SELECT "Calendar_Id", "Calendar_Name", "Calendar_Configuration" FROM "Calendars";

CREATE VIEW "Calendars_Deployments" AS
SELECT X.*, R."Target_Date" FROM "PipelineStageTargetExecutions_Extended" X LEFT JOIN "Releases" R ON R."Release_Id" = X."Release_Id";

CREATE VIEW "Calendars_ReleaseTargetDates" AS
SELECT T.*, R."Application_Id", A."Application_Name", R."Release_Number", R."Release_Name", R."Pipeline_Name"
  FROM "ReleaseTargetDates" T
       JOIN "Releases" R ON R."Release_Id" = T."Release_Id"
       JOIN "Applications" A ON A."Application_Id" = R."Application_Id";

CREATE VIEW "Calendars_ScheduledPromotions" AS
SELECT S.*, B."Pipeline_Name", A."Application_Name"
  FROM "BuildPromotionsScheduled_Extended" S
       JOIN "Builds" B ON B."Build_Id" = S."Build_Id"
       JOIN "Applications" A ON A."Application_Id" = S."Application_Id";

CREATE FUNCTION "Calendars_CreateOrUpdateCalendar"("Calendar_Name" varchar, "CalendarType_Code" char, "Principal_Name" varchar, INOUT "Calendar_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $4 IS NULL THEN
        INSERT INTO "Calendars" ("Calendar_Name", "CalendarType_Code", "Principal_Name", "ModifiedBy_User_Name", "ModifiedOn_Date")
        VALUES ($1, $2, $3, "Session_GetUserName"(), now()) RETURNING "Calendar_Id" INTO "Calendar_Id";
    ELSE
        UPDATE "Calendars" C SET "Calendar_Name" = $1, "CalendarType_Code" = $2, "Principal_Name" = $3,
               "ModifiedBy_User_Name" = "Session_GetUserName"(), "ModifiedOn_Date" = now()
         WHERE C."Calendar_Id" = $4;
    END IF;
END $$;

CREATE FUNCTION "Calendars26_CreateOrUpdateCalendar"("Calendar_Name" varchar, "Calendar_Configuration" xml, INOUT "Calendar_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $3 IS NULL THEN
        INSERT INTO "Calendars" ("Calendar_Name", "Calendar_Configuration") VALUES ($1, $2) RETURNING "Calendar_Id" INTO "Calendar_Id";
    ELSE
        UPDATE "Calendars" C SET "Calendar_Name" = $1, "Calendar_Configuration" = $2 WHERE C."Calendar_Id" = $3;
    END IF;
END $$;

CREATE PROCEDURE "Calendars_DeleteCalendar"("Calendar_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Calendars" C WHERE C."Calendar_Id" = $1 $$;

CREATE PROCEDURE "Calendars26_DeleteCalendar"("Calendar_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Calendars" C WHERE C."Calendar_Id" = $1 $$;

CREATE FUNCTION "Calendars_GetCalendar"("Calendar_Id" integer) RETURNS SETOF "Calendars"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Calendars" C WHERE C."Calendar_Id" = $1 $$;

CREATE FUNCTION "Calendars_GetCalendars"() RETURNS SETOF "Calendars"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Calendars" ORDER BY "Calendar_Name" $$;

CREATE FUNCTION "Calendars26_GetCalendar"("Calendar_Id" integer) RETURNS SETOF "Calendars26"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Calendars26" C WHERE C."Calendar_Id" = $1 $$;

CREATE FUNCTION "Calendars26_GetCalendars"() RETURNS SETOF "Calendars26"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Calendars26" ORDER BY "Calendar_Name" $$;

CREATE FUNCTION "CalendarViews_CreateOrUpdateCalendarView"("Calendar_Id" integer, "CalendarView_Configuration" xml, INOUT "CalendarView_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $3 IS NULL THEN
        INSERT INTO "CalendarViews" ("Calendar_Id", "CalendarView_Configuration") VALUES ($1, $2) RETURNING "CalendarView_Id" INTO "CalendarView_Id";
    ELSE
        UPDATE "CalendarViews" V SET "Calendar_Id" = $1, "CalendarView_Configuration" = $2 WHERE V."CalendarView_Id" = $3;
    END IF;
END $$;

CREATE PROCEDURE "Calendars_DeleteCalendarView"("CalendarView_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "CalendarViews" V WHERE V."CalendarView_Id" = $1 $$;

CREATE FUNCTION "Calendars_GetCalendarViews"("Calendar_Id" integer) RETURNS SETOF "CalendarViews"
LANGUAGE sql STABLE AS $$ SELECT * FROM "CalendarViews" V WHERE $1 IS NULL OR V."Calendar_Id" = $1 ORDER BY V."CalendarView_Id" $$;

CREATE FUNCTION "Calendars_GetDeployments"("ExecutionRunState_Code" char, "Start_Date" timestamptz, "End_Date" timestamptz, "Application_Id" integer,
    "Environment_Id" integer, "Pipeline_Name" varchar, "PipelineStage_Name" varchar) RETURNS SETOF "Calendars_Deployments"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Calendars_Deployments" D
     WHERE ($1 IS NULL OR D."ExecutionRunState_Code" = $1) AND ($2 IS NULL OR D."ExecutionStart_Date" >= $2) AND ($3 IS NULL OR D."ExecutionStart_Date" < $3)
       AND ($4 IS NULL OR D."Application_Id" = $4) AND ($5 IS NULL OR D."Environment_Id" = $5) AND ($6 IS NULL OR D."Pipeline_Name" = $6)
       AND ($7 IS NULL OR D."PipelineStage_Name" = $7)
     ORDER BY D."ExecutionStart_Date"
$$;

CREATE FUNCTION "Calendars_GetReleaseTargetDates"("Start_Date" timestamptz, "End_Date" timestamptz, "Application_Id" integer, "Environment_Id" integer,
    "Pipeline_Name" varchar, "PipelineStage_Name" varchar) RETURNS SETOF "Calendars_ReleaseTargetDates"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Calendars_ReleaseTargetDates" T
     WHERE ($1 IS NULL OR T."End_Date" IS NULL OR T."End_Date" >= $1) AND ($2 IS NULL OR T."Start_Date" < $2)
       AND ($3 IS NULL OR T."Application_Id" = $3) AND ($5 IS NULL OR T."Pipeline_Name" = $5)
     ORDER BY T."Start_Date"
$$;

CREATE FUNCTION "Calendars26_GetReleaseTargetDates"("Calendar_Id" integer, "Start_Date" timestamptz, "End_Date" timestamptz) RETURNS SETOF "Calendars_ReleaseTargetDates"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Calendars_ReleaseTargetDates" T
     WHERE ($2 IS NULL OR T."End_Date" IS NULL OR T."End_Date" >= $2) AND ($3 IS NULL OR T."Start_Date" < $3)
     ORDER BY T."Start_Date"
$$;

CREATE FUNCTION "Calendars26_GetScheduledPromotions"("Calendar_Id" integer, "Start_Date" timestamptz, "End_Date" timestamptz) RETURNS SETOF "Calendars_ScheduledPromotions"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Calendars_ScheduledPromotions" S
     WHERE ($2 IS NULL OR S."PromoteOn_Date" >= $2) AND ($3 IS NULL OR S."PromoteOn_Date" < $3)
     ORDER BY S."PromoteOn_Date"
$$;
