-- The purge history of the retention policies: each retention policy execution with its policy's
-- name, its dates and its log (the entries' text in order, one line each).

CREATE FUNCTION "RetentionPolicies_GetPurgeLog"("RetentionPoliciesPurgeHistoryEntry_Id" integer)
RETURNS TABLE ("RetentionPoliciesPurgeHistoryEntry_Id" integer, "Original_RetentionPolicy_Name" varchar,
    "Start_Date" timestamptz, "End_Date" timestamptz, "LogText_Bytes" bytea)
LANGUAGE sql STABLE AS $$
    SELECT E."Execution_Id", RP."RetentionPolicy_Name", E."Start_Date", E."End_Date",
           (SELECT convert_to(string_agg(convert_from(L."LogEntry_Text", 'UTF8'), E'\r\n' ORDER BY L."Scope_Sequence", L."LogEntry_Sequence"), 'UTF8')
              FROM "ScopedExecutionLogEntries" L
             WHERE L."Execution_Id" = E."Execution_Id")
      FROM "Executions" E
      JOIN "RetentionPolicies" RP ON RP."RetentionPolicy_Id" = E."RetentionPolicy_Id"
     WHERE $1 IS NULL OR E."Execution_Id" = $1
     ORDER BY E."Start_Date" DESC
$$;

CREATE FUNCTION "RetentionPolicies_GetPurgeHistory"()
RETURNS TABLE ("RetentionPoliciesPurgeHistoryEntry_Id" integer, "Original_RetentionPolicy_Name" varchar,
    "Start_Date" timestamptz, "End_Date" timestamptz, "LogText_Bytes" bytea)
LANGUAGE sql STABLE AS $$ SELECT * FROM "RetentionPolicies_GetPurgeLog"(NULL) $$;
