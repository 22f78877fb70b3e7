-- What the service's runners ask that the procedures above do not answer.

-- When a retention policy's latest execution was queued (null when it never ran).
CREATE FUNCTION "RetentionPolicies_GetLastExecutionDate"("RetentionPolicy_Id" integer, INOUT "LastExecution_Date" timestamptz)
LANGUAGE sql STABLE AS $$
    SELECT max(X."CreatedOn_Date") FROM "Executions" X WHERE X."ExecutionMode_Code" = 'R' AND X."RetentionPolicy_Id" = $1
$$;
