-- Build schedules: recurring schedules that create builds of an application's active releases
-- (the service's scheduled build dispatcher runs them when they fall due), with the values they
-- give the releases' build variables.

CREATE TABLE "BuildSchedules" (
    "Schedule_Id" serial PRIMARY KEY,
    "Schedule_Name" varchar NOT NULL,
    "Schedule_Type" varchar NOT NULL,
    "Application_Id" integer NOT NULL REFERENCES "Applications" ON DELETE CASCADE,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "StartTime_Minutes" integer,
    "EndTime_Minutes" integer,
    "DailyInterval_Minutes" integer,
    "Recurrence_Type" varchar,
    "RecurrenceFrequency_Value" varchar,
    "RecurrenceWeeklyDay_Mask" varchar,
    "RecurrenceMonthlyDay_Value" smallint,
    "RecurrenceMonthlyRelativityDay_Value" integer,
    "RecurrenceMonthlyRelativityDay_Type" varchar,
    "RecurrenceMonthlyRelativityWeek_Type" varchar,
    "RecurrenceMonthlyRelativityWeekDay_Value" smallint,
    "ReleaseFilter_ReleaseType_Code" varchar,
    "ReleaseFilter_Pipeline_Id" integer,
    "ReleaseFilter_Release_Number" varchar,
    "Releasefilter_Workflow_Id" integer,
    "BuildImporter_Configuration" xml,
    "LastExecution_Date" timestamptz,
    "Created_Date" timestamptz NOT NULL DEFAULT now()
);

CREATE TABLE "BuildScheduleVariableDefinitions" (
    "Schedule_Id" integer NOT NULL REFERENCES "BuildSchedules" ON DELETE CASCADE,
    "Variable_Name" varchar NOT NULL,
    "Value_Text" text,
    "DefaultValue_Text" text,
    PRIMARY KEY ("Schedule_Id", "Variable_Name")
);

CREATE VIEW "BuildSchedules_Extended" AS
SELECT S.*, A."Application_Name" FROM "BuildSchedules" S JOIN "Applications" A ON A."Application_Id" = S."Application_Id";

CREATE VIEW "BuildScheduleVariableDefinitions_Extended" AS SELECT V.* FROM "BuildScheduleVariableDefinitions" V;

CREATE FUNCTION "BuildSchedules_CreateOrUpdateRecurring"(INOUT "Schedule_Id" integer, "Schedule_Name" varchar, "Application_Id" integer,
    "StartTime_Minutes" integer, "EndTime_Minutes" integer, "DailyInterval_Minutes" integer, "Recurrence_Type" varchar,
    "RecurrenceFrequency_Value" integer, "RecurrenceWeeklyDay_Mask" varchar, "RecurrenceMonthlyDay_Value" integer,
    "RecurrenceMonthlyRelativityDay_Value" integer, "RecurrenceMonthlyRelativityDay_Type" varchar, "RecurrenceMonthlyRelativityWeek_Type" varchar,
    "RecurrenceMonthlyRelativityWeekDay_Value" integer, "ReleaseFilter_ReleaseType_Code" varchar, "ReleaseFilter_Pipeline_Id" integer,
    "ReleaseFilter_Release_Number" varchar, "BuildImporter_Configuration" xml, "Active_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "BuildSchedules" ("Schedule_Name", "Schedule_Type", "Application_Id", "Active_Indicator", "StartTime_Minutes", "EndTime_Minutes",
            "DailyInterval_Minutes", "Recurrence_Type", "RecurrenceFrequency_Value", "RecurrenceWeeklyDay_Mask", "RecurrenceMonthlyDay_Value",
            "RecurrenceMonthlyRelativityDay_Value", "RecurrenceMonthlyRelativityDay_Type", "RecurrenceMonthlyRelativityWeek_Type",
            "RecurrenceMonthlyRelativityWeekDay_Value", "ReleaseFilter_ReleaseType_Code", "ReleaseFilter_Pipeline_Id", "ReleaseFilter_Release_Number",
            "BuildImporter_Configuration")
        VALUES ($2, 'Recurring', $3, COALESCE($19, TRUE), $4, $5, $6, $7, $8::varchar, $9, $10, $11, $12, $13, $14, $15, $16, $17, $18)
        RETURNING "Schedule_Id" INTO "Schedule_Id";
    ELSE
        UPDATE "BuildSchedules" S
           SET "Schedule_Name" = $2, "Active_Indicator" = COALESCE($19, S."Active_Indicator"), "StartTime_Minutes" = $4, "EndTime_Minutes" = $5,
               "DailyInterval_Minutes" = $6, "Recurrence_Type" = $7, "RecurrenceFrequency_Value" = $8::varchar, "RecurrenceWeeklyDay_Mask" = $9,
               "RecurrenceMonthlyDay_Value" = $10, "RecurrenceMonthlyRelativityDay_Value" = $11, "RecurrenceMonthlyRelativityDay_Type" = $12,
               "RecurrenceMonthlyRelativityWeek_Type" = $13, "RecurrenceMonthlyRelativityWeekDay_Value" = $14, "ReleaseFilter_ReleaseType_Code" = $15,
               "ReleaseFilter_Pipeline_Id" = $16, "ReleaseFilter_Release_Number" = $17, "BuildImporter_Configuration" = $18
         WHERE S."Schedule_Id" = $1;
    END IF;
END $$;

CREATE FUNCTION "BuildSchedules_GetBuildSchedules"("Application_Id" integer, "Schedule_Type" varchar) RETURNS SETOF "BuildSchedules_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "BuildSchedules_Extended" S
     WHERE ($1 IS NULL OR S."Application_Id" = $1) AND ($2 IS NULL OR S."Schedule_Type" = $2)
     ORDER BY S."Schedule_Name"
$$;

CREATE PROCEDURE "BuildSchedules_SetLastExecutionDate"("BuildSchedule_Id" integer, "LastExecution_Date" timestamptz)
LANGUAGE sql AS $$ UPDATE "BuildSchedules" S SET "LastExecution_Date" = $2 WHERE S."Schedule_Id" = $1 $$;
