-- The older error log entry page names a message by a Guid: each logged message gets one, and the
-- message is read back under the older column names (severity, description, server name). The Guid
-- comes as text, as the older page passes it.

ALTER TABLE "LogMessages" ADD COLUMN "LogMessage_Guid" uuid NOT NULL UNIQUE DEFAULT gen_random_uuid();
CREATE OR REPLACE VIEW "LogMessages_Extended" AS SELECT * FROM "LogMessages";

CREATE FUNCTION "LogMessages_GetMessageByGuid"("LogMessage_Guid" varchar)
RETURNS TABLE ("LogMessage_Guid" uuid, "Logged_Date" timestamptz, "Severity_Level" integer, "Description_Text" text,
    "Exception_Type_Name" varchar, "Exception_StackTrace_Text" text, "Server_Name" varchar)
LANGUAGE sql STABLE AS $$
    SELECT L."LogMessage_Guid", L."Logged_Date", L."Message_Level", L."Message_Text",
           NULL::varchar, convert_from(L."Details_Bytes", 'UTF8'), S."Server_Name"
      FROM "LogMessages" L
           LEFT JOIN "Servers" S ON S."Server_Id" = L."Server_Id"
     WHERE L."LogMessage_Guid" = $1::uuid
$$;
