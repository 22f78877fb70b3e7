-- The administration pages' direct edits (AdminEdit) of rows the other pages don't change.

CREATE PROCEDURE "AdminEdit_EditChangeScript"("Script_Id" integer, "Script_Text" text)
LANGUAGE sql AS $$ UPDATE "DatabaseChangeScripts" S SET "Script_Text" = $2 WHERE S."Script_Id" = $1 $$;
