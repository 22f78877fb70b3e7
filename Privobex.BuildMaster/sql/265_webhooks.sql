-- Webhooks: a named trigger that runs a plan, global or of an application, with its configuration
-- stored as persisted-object XML.
CREATE TABLE "Webhooks" (
    "Webhook_Id" serial PRIMARY KEY,
    "Webhook_Name" varchar NOT NULL,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Webhook_Configuration" text,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "Plan_Name" varchar,
    "CreateVariables_Indicator" boolean NOT NULL DEFAULT FALSE,
    "LastRun_Date" timestamp
);
CREATE UNIQUE INDEX "Webhooks_Name" ON "Webhooks" (COALESCE("Application_Id", 0), "Webhook_Name");

-- Creates the webhook when no id is given (or rewrites the one of that name in the same
-- application), else rewrites the one with the id; returns its id.
CREATE FUNCTION "Webhooks_CreateOrUpdateWebhook"("Webhook_Name" varchar, "Application_Id" integer, "Webhook_Configuration" text,
    "Active_Indicator" boolean, "Plan_Name" varchar, INOUT "Webhook_Id" integer, "CreateVariables_Indicator" boolean DEFAULT NULL)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $6 IS NULL THEN
        INSERT INTO "Webhooks" ("Webhook_Name", "Application_Id", "Webhook_Configuration", "Active_Indicator", "Plan_Name", "CreateVariables_Indicator")
        VALUES ($1, $2, $3, COALESCE($4, TRUE), $5, COALESCE($7, FALSE))
        ON CONFLICT (COALESCE("Application_Id", 0), "Webhook_Name") DO UPDATE SET "Webhook_Configuration" = EXCLUDED."Webhook_Configuration",
            "Active_Indicator" = EXCLUDED."Active_Indicator", "Plan_Name" = EXCLUDED."Plan_Name", "CreateVariables_Indicator" = EXCLUDED."CreateVariables_Indicator"
        RETURNING "Webhook_Id" INTO "Webhook_Id";
    ELSE
        UPDATE "Webhooks" W SET "Webhook_Name" = $1, "Application_Id" = $2, "Webhook_Configuration" = $3, "Active_Indicator" = COALESCE($4, TRUE),
               "Plan_Name" = $5, "CreateVariables_Indicator" = COALESCE($7, W."CreateVariables_Indicator")
         WHERE W."Webhook_Id" = $6;
    END IF;
END $$;
