-- Dashboards (the older pages' boards of gadgets): one of each scope for an application (the system's
-- has no application), made when first asked for, and its gadgets in four zones (1 and 4 full width,
-- 2 and 3 half width), each gadget's settings as persisted XML.
CREATE TABLE "Dashboards" (
    "Dashboard_Id" serial PRIMARY KEY,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "DashboardScope_Code" char(1) NOT NULL,
    UNIQUE NULLS NOT DISTINCT ("Application_Id", "DashboardScope_Code")
);

CREATE TABLE "DashboardGadgets" (
    "Gadget_Id" serial PRIMARY KEY,
    "Dashboard_Id" integer NOT NULL REFERENCES "Dashboards" ON DELETE CASCADE,
    "Dashboard_Zone" integer NOT NULL,
    "Display_Sequence" integer NOT NULL,
    "DashboardGadget_Name" varchar NOT NULL,
    "DashboardGadget_Description" text,
    "DashboardGadget_Configuration" text NOT NULL
);

CREATE VIEW "DashboardGadgets_Extended" AS
SELECT G.*, D."Application_Id", D."DashboardScope_Code"
  FROM "DashboardGadgets" G
  JOIN "Dashboards" D ON D."Dashboard_Id" = G."Dashboard_Id";

-- The dashboard of the scope for the application (null: the system's), made when there is none yet.
CREATE FUNCTION "Dashboards_GetDashboard"("Application_Id" integer, "DashboardScope_Code" char)
RETURNS SETOF "Dashboards"
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO "Dashboards" ("Application_Id", "DashboardScope_Code") VALUES ($1, $2) ON CONFLICT DO NOTHING;
    RETURN QUERY SELECT * FROM "Dashboards" D WHERE D."Application_Id" IS NOT DISTINCT FROM $1 AND D."DashboardScope_Code" = $2;
END $$;

-- The gadgets of a dashboard, by zone and in display order.
CREATE FUNCTION "Dashboards_GetGadgets"("Dashboard_Id" integer) RETURNS SETOF "DashboardGadgets_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "DashboardGadgets_Extended" G WHERE G."Dashboard_Id" = $1
     ORDER BY G."Dashboard_Zone", G."Display_Sequence", G."Gadget_Id"
$$;

CREATE FUNCTION "Dashboards_GetGadget"("Gadget_Id" integer) RETURNS SETOF "DashboardGadgets_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "DashboardGadgets_Extended" G WHERE G."Gadget_Id" = $1 $$;

-- Adds a gadget (no id) last in its zone, or saves a gadget's zone, place and settings.
CREATE PROCEDURE "Dashboards_CreateOrUpdateGadget"("Gadget_Id" integer, "Dashboard_Id" integer, "Dashboard_Zone" integer,
    "Display_Sequence" integer, "DashboardGadget_Name" varchar, "DashboardGadget_Description" text,
    "DashboardGadget_Configuration" text)
LANGUAGE plpgsql AS $$
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "DashboardGadgets" ("Dashboard_Id", "Dashboard_Zone", "Display_Sequence", "DashboardGadget_Name",
            "DashboardGadget_Description", "DashboardGadget_Configuration")
        VALUES ($2, $3, COALESCE($4, (SELECT COALESCE(MAX(G."Display_Sequence"), 0) + 1 FROM "DashboardGadgets" G
                                       WHERE G."Dashboard_Id" = $2 AND G."Dashboard_Zone" = $3)), $5, $6, $7);
    ELSE
        UPDATE "DashboardGadgets" G
           SET "Dashboard_Zone" = $3, "Display_Sequence" = COALESCE($4, G."Display_Sequence"),
               "DashboardGadget_Name" = $5, "DashboardGadget_Description" = $6, "DashboardGadget_Configuration" = $7
         WHERE G."Gadget_Id" = $1;
    END IF;
END $$;
