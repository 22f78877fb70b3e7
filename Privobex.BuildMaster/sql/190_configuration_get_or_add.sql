-- A configuration value, stored first when the key has none yet
CREATE FUNCTION "Configuration_GetOrAddValue"("Key_Name" varchar, "Value_Text" text) RETURNS text
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "Configuration" ("Key_Name", "Value_Text") VALUES ($1, $2) ON CONFLICT ("Scope_Name", "Key_Name") DO NOTHING;
    UPDATE "Configuration" C SET "Value_Text" = $2 WHERE C."Scope_Name" = '' AND C."Key_Name" = $1 AND C."Value_Text" IS NULL;
    RETURN (SELECT C."Value_Text" FROM "Configuration" C WHERE C."Scope_Name" = '' AND C."Key_Name" = $1);
END $$;
