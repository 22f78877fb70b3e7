-- Webhooks (265_webhooks.sql) as the application setup and trigger pages list them, with their
-- application's name.

CREATE VIEW "Webhooks_Extended" AS
SELECT W.*, A."Application_Name"
  FROM "Webhooks" W
       LEFT JOIN "Applications" A ON A."Application_Id" = W."Application_Id";

CREATE FUNCTION "Webhooks_GetWebhooks"("IncludeInactive_Indicator" boolean) RETURNS SETOF "Webhooks_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Webhooks_Extended" W WHERE W."Active_Indicator" OR COALESCE($1, FALSE) ORDER BY W."Webhook_Name"
$$;

CREATE FUNCTION "Webhooks_GetWebhook"("Webhook_Id" integer) RETURNS SETOF "Webhooks_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Webhooks_Extended" W WHERE W."Webhook_Id" = $1 $$;
