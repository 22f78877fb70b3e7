-- The older release page's summary of a change control: each of its environments, whether it was performed
-- there, and the newest performance.
CREATE FUNCTION "ChangeControlPerformances_GetReleaseSummary"("Summary_ChangeControl_Id" integer)
RETURNS TABLE ("ChangeControl_Id" integer, "Environment_Id" integer, "Environment_Name" varchar,
    "ChangeControlPerformed_Indicator" char(1), "PerformedBy_User_Name" varchar, "Performed_Date" timestamptz,
    "Notes_Text" text)
LANGUAGE sql STABLE AS $$
    SELECT CE."ChangeControl_Id", CE."Environment_Id", CE."Environment_Name",
           CASE WHEN P."ChangeControlPerformance_Id" IS NULL THEN 'N' ELSE 'Y' END,
           P."PerformedBy_User_Name", P."Performed_Date", P."Notes_Text"
      FROM "ChangeControlEnvironments_Extended" CE
      LEFT JOIN LATERAL (
            SELECT * FROM "ChangeControlPerformances" N
             WHERE N."ChangeControl_Id" = CE."ChangeControl_Id" AND N."Environment_Id" = CE."Environment_Id"
             ORDER BY N."ChangeControlPerformance_Id" DESC
             LIMIT 1) P ON TRUE
     WHERE CE."ChangeControl_Id" = $1
     ORDER BY CE."Environment_Name"
$$;
