-- Notifiers of the older extensibility model: a user's notifiers and, with no owner, the system's triggers;
-- each holds its extension's persisted configuration and the codes of the events it is sent.
CREATE TABLE "Notifiers" (
    "Notifier_Id" serial PRIMARY KEY,
    "Notifier_Name" varchar(50) NOT NULL,
    "Notifier_Description" text,
    "Notifier_Configuration" text NOT NULL,
    "Owner_User_Name" varchar,
    "Active_Indicator" boolean NOT NULL DEFAULT TRUE,
    "Event_Codes_Csv" varchar
);

CREATE FUNCTION "Notifiers_GetNotifier"("Notifier_Id" integer) RETURNS SETOF "Notifiers"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Notifiers" N WHERE N."Notifier_Id" = $1 $$;

-- The notifiers of the user (every notifier and trigger when null), by name.
CREATE FUNCTION "Notifiers_GetNotifiers"("Owner_User_Name" varchar) RETURNS SETOF "Notifiers"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Notifiers" N WHERE $1 IS NULL OR N."Owner_User_Name" = $1 ORDER BY N."Notifier_Name"
$$;

-- Creates a notifier (no id) or updates one.
CREATE PROCEDURE "Notifiers_CreateOrUpdateNotifier"("Notifier_Id" integer, "Notifier_Name" varchar,
    "Notifier_Description" text, "Notifier_Configuration" text, "Owner_User_Name" varchar, "Active_Indicator" boolean,
    "Event_Codes_Csv" varchar)
LANGUAGE sql AS $$
    INSERT INTO "Notifiers" ("Notifier_Name", "Notifier_Description", "Notifier_Configuration", "Owner_User_Name",
        "Active_Indicator", "Event_Codes_Csv")
    SELECT $2, $3, $4, $5, COALESCE($6, TRUE), $7 WHERE $1 IS NULL;
    UPDATE "Notifiers" N
       SET "Notifier_Name" = $2, "Notifier_Description" = $3, "Notifier_Configuration" = $4,
           "Active_Indicator" = COALESCE($6, N."Active_Indicator"), "Event_Codes_Csv" = $7
     WHERE N."Notifier_Id" = $1;
$$;

CREATE PROCEDURE "Notifiers_DeleteNotifier"("Notifier_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Notifiers" N WHERE N."Notifier_Id" = $1 $$;
