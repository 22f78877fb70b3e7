-- Settings of the older scope-and-key scheme (DatabaseConfigSource: scope "CoreEx", key "ApiKey")
CREATE FUNCTION "Configuration_GetValue"("Scope_Name" varchar, "Key_Name" varchar, INOUT "Value_Text" text)
LANGUAGE sql STABLE AS $$
    SELECT C."Value_Text" FROM "Configuration" C WHERE C."Scope_Name" = $1 AND C."Key_Name" = $2
$$;

CREATE PROCEDURE "Configuration_SetValue"("Scope_Name" varchar, "Key_Name" varchar, "Value_Text" text)
LANGUAGE sql AS $$
    INSERT INTO "Configuration" ("Scope_Name", "Key_Name", "Value_Text") VALUES ($1, $2, $3)
    ON CONFLICT ("Scope_Name", "Key_Name") DO UPDATE SET "Value_Text" = EXCLUDED."Value_Text"
$$;
