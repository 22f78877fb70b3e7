-- Build schedules triggered by a commit under a source control path or by a request to their URL,
-- beside the recurring ones (145_build_schedules.sql): their settings, saving and deleting a
-- schedule, and the values a schedule gives the application's build variables.

ALTER TABLE "BuildSchedules"
    ADD COLUMN "SourceControl_Path_Name" varchar,
    ADD COLUMN "SourceControl_Provider_Id" integer REFERENCES "Providers" ON DELETE CASCADE,
    ADD COLUMN "SourceControl_QuietPeriod_Minutes" integer,
    ADD COLUMN "Url_AllowedIP_CSV" varchar,
    ADD COLUMN "Url_Username_Text" varchar,
    ADD COLUMN "Url_Password_Text" varchar;

CREATE OR REPLACE VIEW "BuildSchedules_Extended" AS
SELECT S."Schedule_Id", S."Schedule_Name", S."Schedule_Type", S."Application_Id", S."Active_Indicator", S."StartTime_Minutes",
       S."EndTime_Minutes", S."DailyInterval_Minutes", S."Recurrence_Type", S."RecurrenceFrequency_Value", S."RecurrenceWeeklyDay_Mask",
       S."RecurrenceMonthlyDay_Value", S."RecurrenceMonthlyRelativityDay_Value", S."RecurrenceMonthlyRelativityDay_Type",
       S."RecurrenceMonthlyRelativityWeek_Type", S."RecurrenceMonthlyRelativityWeekDay_Value", S."ReleaseFilter_ReleaseType_Code",
       S."ReleaseFilter_Pipeline_Id", S."ReleaseFilter_Release_Number", S."Releasefilter_Workflow_Id", S."BuildImporter_Configuration",
       S."LastExecution_Date", S."Created_Date", A."Application_Name",
       S."SourceControl_Path_Name", S."SourceControl_Provider_Id", P."Provider_Name" AS "SourceControl_Provider_Name",
       S."SourceControl_QuietPeriod_Minutes", S."Url_AllowedIP_CSV", S."Url_Username_Text", S."Url_Password_Text"
  FROM "BuildSchedules" S
  JOIN "Applications" A ON A."Application_Id" = S."Application_Id"
  LEFT JOIN "Providers" P ON P."Provider_Id" = S."SourceControl_Provider_Id";

CREATE FUNCTION "BuildSchedules_CreateOrUpdateSCMTriggered"(INOUT "Schedule_Id" integer, "Schedule_Name" varchar, "Application_Id" integer,
    "SourceControl_Path_Name" varchar, "SourceControl_Provider_Id" integer, "SourceControl_QuietPeriod_Minutes" integer,
    "ReleaseFilter_ReleaseType_Code" varchar, "ReleaseFilter_Pipeline_Id" integer, "ReleaseFilter_Release_Number" varchar, "Active_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "BuildSchedules" ("Schedule_Name", "Schedule_Type", "Application_Id", "Active_Indicator", "SourceControl_Path_Name",
            "SourceControl_Provider_Id", "SourceControl_QuietPeriod_Minutes", "ReleaseFilter_ReleaseType_Code", "ReleaseFilter_Pipeline_Id",
            "ReleaseFilter_Release_Number")
        VALUES ($2, 'SCMTriggered', $3, COALESCE($10, TRUE), $4, $5, $6, $7, $8, $9)
        RETURNING "Schedule_Id" INTO "Schedule_Id";
    ELSE
        UPDATE "BuildSchedules" S
           SET "Schedule_Name" = $2, "Active_Indicator" = COALESCE($10, S."Active_Indicator"), "SourceControl_Path_Name" = $4,
               "SourceControl_Provider_Id" = $5, "SourceControl_QuietPeriod_Minutes" = $6, "ReleaseFilter_ReleaseType_Code" = $7,
               "ReleaseFilter_Pipeline_Id" = $8, "ReleaseFilter_Release_Number" = $9
         WHERE S."Schedule_Id" = $1;
    END IF;
END $$;

CREATE FUNCTION "BuildSchedules_CreateOrUpdateURLTriggered"(INOUT "Schedule_Id" integer, "Schedule_Name" varchar, "Application_Id" integer,
    "Url_AllowedIP_CSV" varchar, "Url_Username_Text" varchar, "Url_Password_Text" varchar, "ReleaseFilter_ReleaseType_Code" varchar,
    "ReleaseFilter_Pipeline_Id" integer, "ReleaseFilter_Release_Number" varchar, "BuildImporter_Configuration" xml, "Active_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "BuildSchedules" ("Schedule_Name", "Schedule_Type", "Application_Id", "Active_Indicator", "Url_AllowedIP_CSV",
            "Url_Username_Text", "Url_Password_Text", "ReleaseFilter_ReleaseType_Code", "ReleaseFilter_Pipeline_Id",
            "ReleaseFilter_Release_Number", "BuildImporter_Configuration")
        VALUES ($2, 'URLTriggered', $3, COALESCE($11, TRUE), $4, $5, $6, $7, $8, $9, $10)
        RETURNING "Schedule_Id" INTO "Schedule_Id";
    ELSE
        UPDATE "BuildSchedules" S
           SET "Schedule_Name" = $2, "Active_Indicator" = COALESCE($11, S."Active_Indicator"), "Url_AllowedIP_CSV" = $4,
               "Url_Username_Text" = $5, "Url_Password_Text" = $6, "ReleaseFilter_ReleaseType_Code" = $7, "ReleaseFilter_Pipeline_Id" = $8,
               "ReleaseFilter_Release_Number" = $9, "BuildImporter_Configuration" = $10
         WHERE S."Schedule_Id" = $1;
    END IF;
END $$;

CREATE PROCEDURE "BuildSchedules_DeleteBuildSchedule"("BuildSchedule_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "BuildSchedules" S WHERE S."Schedule_Id" = $1 $$;

-- The value the schedule gives the variable the declaration names; a null value removes it.
CREATE PROCEDURE "BuildSchedules_SetVariableDefinition"("BuildSchedule_Id" integer, "VariableDeclaration_Id" integer, "Value_Text" text)
LANGUAGE plpgsql AS $$
DECLARE variable_name varchar := (SELECT D."Variable_Name" FROM "VariableDeclarations" D WHERE D."VariableDeclaration_Id" = $2);
BEGIN
    IF $3 IS NULL THEN
        DELETE FROM "BuildScheduleVariableDefinitions" V WHERE V."Schedule_Id" = $1 AND V."Variable_Name" = variable_name;
    ELSE
        INSERT INTO "BuildScheduleVariableDefinitions" ("Schedule_Id", "Variable_Name", "Value_Text") VALUES ($1, variable_name, $3)
        ON CONFLICT ("Schedule_Id", "Variable_Name") DO UPDATE SET "Value_Text" = EXCLUDED."Value_Text";
    END IF;
END $$;
