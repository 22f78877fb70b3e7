-- The provider pages of the administration: deleting a provider of the older extensibility model.

CREATE PROCEDURE "Providers_DeleteProvider"("Provider_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Providers" P WHERE P."Provider_Id" = $1 $$;
