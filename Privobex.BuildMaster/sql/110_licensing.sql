-- Licence keys as entered and activated (checking them stays with the program), and feature
-- levels set for the system or an application.

CREATE TABLE "LicenseKeys" (
    "LicenseKey_Text" varchar PRIMARY KEY,
    "AddedBy_User_Name" varchar,
    "AddedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ActivationCode_Text" text,
    "ActivatedBy_User_Name" varchar,
    "ActivatedOn_Date" timestamptz
);

CREATE TABLE "FeatureLevels" (
    "Feature_Code" varchar,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Feature_Level" integer NOT NULL
);
CREATE UNIQUE INDEX "FeatureLevels_Scope" ON "FeatureLevels" (COALESCE("Feature_Code", ''), COALESCE("Application_Id", 0));

CREATE FUNCTION "LicenseKeys_GetLicenseKeys"() RETURNS SETOF "LicenseKeys"
LANGUAGE sql STABLE AS $$ SELECT * FROM "LicenseKeys" ORDER BY "AddedOn_Date" $$;

CREATE PROCEDURE "LicenseKeys_AddLicenseKey"("LicenseKey_Text" varchar)
LANGUAGE sql AS $$
    INSERT INTO "LicenseKeys" ("LicenseKey_Text", "AddedBy_User_Name") VALUES ($1, "Session_GetUserName"()) ON CONFLICT DO NOTHING
$$;

CREATE PROCEDURE "LicenseKeys_ActivateLicenseKey"("LicenseKey_Text" varchar, "ActivationCode_Text" text)
LANGUAGE sql AS $$
    UPDATE "LicenseKeys" K SET "ActivationCode_Text" = $2, "ActivatedBy_User_Name" = "Session_GetUserName"(), "ActivatedOn_Date" = now()
     WHERE K."LicenseKey_Text" = $1
$$;

CREATE PROCEDURE "LicenseKeys_DeleteLicenseKey"("LicenseKey_Text" varchar)
LANGUAGE sql AS $$ DELETE FROM "LicenseKeys" K WHERE K."LicenseKey_Text" = $1 $$;

-- The level set for the feature in the application, else for the feature, else the system level
-- (no feature code); null when none is set.
CREATE FUNCTION "Features_GetFeatureLevel"("Feature_Code" varchar, "Application_Id" integer, INOUT "Feature_Level" integer)
LANGUAGE sql STABLE AS $$
    SELECT F."Feature_Level" FROM "FeatureLevels" F
     WHERE (F."Feature_Code" IS NULL OR F."Feature_Code" = $1) AND (F."Application_Id" IS NULL OR F."Application_Id" = $2)
     ORDER BY (F."Application_Id" IS NULL), (F."Feature_Code" IS NULL)
     LIMIT 1
$$;
