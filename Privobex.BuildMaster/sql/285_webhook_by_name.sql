-- A webhook by id or, with no id, by name (as the /api/hooks/ handler finds it), with whether its
-- application is active.
CREATE VIEW "Webhooks_WithApplication" AS
SELECT W.*, A."Active_Indicator" AS "Application_Active_Indicator"
  FROM "Webhooks_Extended" W LEFT JOIN "Applications" A ON A."Application_Id" = W."Application_Id";

CREATE FUNCTION "Webhooks_GetWebhook"("Webhook_Id" integer, "Webhook_Name" varchar) RETURNS SETOF "Webhooks_WithApplication"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Webhooks_WithApplication" W
     WHERE W."Webhook_Id" = $1 OR ($1 IS NULL AND W."Webhook_Name" = $2)
     ORDER BY W."Application_Id" NULLS FIRST
     LIMIT 1
$$;
