-- Environments deleted from the infrastructure pages: marked inactive unless purged, and brought back.
CREATE PROCEDURE "Environments_DeleteEnvironment"("Environment_Id" integer, "Purge_Indicator" boolean)
LANGUAGE plpgsql AS $$
BEGIN
    IF $2 THEN
        DELETE FROM "Environments" E WHERE E."Environment_Id" = $1;
    ELSE
        UPDATE "Environments" E SET "Active_Indicator" = FALSE WHERE E."Environment_Id" = $1;
    END IF;
END $$;

CREATE PROCEDURE "Environments_UndeleteEnvironment"("Environment_Id" integer)
LANGUAGE sql AS $$ UPDATE "Environments" E SET "Active_Indicator" = TRUE WHERE E."Environment_Id" = $1 $$;
