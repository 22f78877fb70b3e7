-- The older "My Tasks" page: the manual actions of running build executions assigned to a user or to one
-- of the user's groups, each known by one id, which the page's "Mark Complete" link completes.
ALTER TABLE "ManualActions" ADD COLUMN "ManualAction_Id" serial UNIQUE;

CREATE FUNCTION "Executions_GetManualActionsInProgressForUser"("User_Name" varchar, "GroupNames_Csv" text)
RETURNS TABLE ("BuildExecution_PlanAction_Id" integer, "Execution_Id" integer, "ManualAction_Sequence" integer, "Task_Name" varchar,
    "Task_Description" text, "AssignedTo_Principal_Name" varchar, "Action_ExecutionStarted_Date" timestamptz, "Application_Id" integer,
    "Application_Name" varchar, "Release_Number" varchar, "Release_Name" varchar, "Build_Number" varchar)
LANGUAGE sql STABLE AS $$
    SELECT M."ManualAction_Id", M."Execution_Id", M."ManualAction_Sequence", M."Task_Name", M."Task_Description",
           M."AssignedTo_Principal_Name", X."Start_Date", X."Application_Id", X."Application_Name", X."Release_Number",
           X."Release_Name", X."Build_Number"
      FROM "ManualActions" M
      JOIN "Executions_Extended" X ON X."Execution_Id" = M."Execution_Id"
     WHERE M."CompletedBy_User_Name" IS NULL AND X."ExecutionRunState_Code" <> 'C' AND X."Build_Id" IS NOT NULL
       AND (M."AssignedTo_Principal_Name" = $1
            OR M."AssignedTo_Principal_Name" = ANY (string_to_array(NULLIF($2, ''), ',')))
     ORDER BY X."Start_Date", M."Execution_Id", M."ManualAction_Sequence"
$$;

-- Completes the manual action with the id, as done by the user, when it is assigned to the user or to one of
-- the user's groups (comma-separated).
CREATE PROCEDURE "Executions_CompleteManualAction"("ManualAction_Id" integer, "CompletedBy_User_Name" varchar, "GroupNames_Csv" text)
LANGUAGE sql AS $$
    UPDATE "ManualActions" SET "CompletedBy_User_Name" = $2, "Completed_Date" = now()
     WHERE "ManualAction_Id" = $1 AND "CompletedBy_User_Name" IS NULL
       AND ("AssignedTo_Principal_Name" = $2 OR "AssignedTo_Principal_Name" = ANY (string_to_array(NULLIF($3, ''), ',')))
$$;
