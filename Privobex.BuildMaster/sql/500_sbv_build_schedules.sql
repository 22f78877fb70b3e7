-- The workflow whose releases a build schedule builds (the older schedule pages' release filter; the
-- scheduled build dispatcher reads it as Releasefilter_Workflow_Id). A null workflow means any.

CREATE PROCEDURE "BuildSchedules_SetReleaseFilterWorkflow"("BuildSchedule_Id" integer, "Workflow_Id" integer)
LANGUAGE sql AS $$ UPDATE "BuildSchedules" S SET "Releasefilter_Workflow_Id" = $2 WHERE S."Schedule_Id" = $1 $$;
