-- Rafts: named stores of plans, pipelines, scripts and other items. A raft without
-- configuration keeps its items here, each save of an item a new version.

CREATE TABLE "Rafts" (
    "Raft_Id" serial PRIMARY KEY,
    "Raft_Name" varchar NOT NULL UNIQUE,
    "Environment_Id" integer REFERENCES "Environments" ON DELETE SET NULL,
    "Raft_Configuration" xml
);

-- The raft the program uses when none is named (BuildMasterSdkConfig.DefaultRaftName).
INSERT INTO "Rafts" ("Raft_Name") VALUES ('Default');

CREATE TABLE "RaftItems" (
    "RaftItem_Id" serial PRIMARY KEY,
    "Raft_Id" integer NOT NULL REFERENCES "Rafts" ON DELETE CASCADE,
    "RaftItemType_Code" integer NOT NULL,
    "RaftItem_Name" varchar NOT NULL,
    "Application_Id" integer REFERENCES "Applications" ON DELETE CASCADE,
    "Deleted_Indicator" boolean NOT NULL DEFAULT FALSE
);
CREATE UNIQUE INDEX "RaftItems_Name" ON "RaftItems" ("Raft_Id", "RaftItemType_Code", "RaftItem_Name", COALESCE("Application_Id", 0));

CREATE TABLE "RaftItemVersions" (
    "RaftItem_Id" integer NOT NULL REFERENCES "RaftItems" ON DELETE CASCADE,
    "RaftItemVersion_Number" integer NOT NULL,
    "Content_Bytes" bytea NOT NULL,
    "ModifiedOn_Date" timestamptz NOT NULL DEFAULT now(),
    "ModifiedBy_User_Name" varchar,
    PRIMARY KEY ("RaftItem_Id", "RaftItemVersion_Number")
);

CREATE VIEW "RaftItems_Extended" AS
SELECT I."RaftItem_Id", I."Raft_Id", R."Raft_Name", I."RaftItemType_Code", I."RaftItem_Name", I."Application_Id", A."Application_Name",
       V."RaftItemVersion_Number", V."Content_Bytes", V."ModifiedOn_Date", V."ModifiedBy_User_Name"
  FROM "RaftItems" I
       JOIN "Rafts" R ON R."Raft_Id" = I."Raft_Id"
       LEFT JOIN "Applications" A ON A."Application_Id" = I."Application_Id"
       JOIN LATERAL (SELECT * FROM "RaftItemVersions" V WHERE V."RaftItem_Id" = I."RaftItem_Id"
                      ORDER BY V."RaftItemVersion_Number" DESC LIMIT 1) V ON TRUE
 WHERE NOT I."Deleted_Indicator";

CREATE FUNCTION "Rafts_CreateOrUpdateRaft"("Raft_Name" varchar, "Environment_Id" integer, "Raft_Configuration" xml, INOUT "Raft_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $4 IS NULL THEN
        INSERT INTO "Rafts" ("Raft_Name", "Environment_Id", "Raft_Configuration") VALUES ($1, $2, $3) RETURNING "Raft_Id" INTO "Raft_Id";
    ELSE
        UPDATE "Rafts" R SET "Raft_Name" = $1, "Environment_Id" = $2, "Raft_Configuration" = $3 WHERE R."Raft_Id" = $4;
    END IF;
END $$;

CREATE PROCEDURE "Rafts_DeleteRaft"("Raft_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Rafts" R WHERE R."Raft_Id" = $1 $$;

CREATE FUNCTION "Rafts_GetRaft"("Raft_Id" integer, "Raft_Name" varchar) RETURNS SETOF "Rafts"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Rafts" R WHERE R."Raft_Id" = $1 OR ($1 IS NULL AND R."Raft_Name" = $2) $$;

CREATE FUNCTION "Rafts_GetRafts"() RETURNS SETOF "Rafts"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Rafts" ORDER BY "Raft_Name" $$;

-- Saving an item adds a version; an item deleted without its history comes back on the next save.
CREATE FUNCTION "Rafts_CreateOrUpdateRaftItem"("Raft_Id" integer, "RaftItemType_Code" integer, "RaftItem_Name" varchar, "ModifiedOn_Date" timestamptz,
    "ModifiedBy_User_Name" varchar, "Content_Bytes" bytea, "Application_Id" integer, INOUT "RaftItem_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
DECLARE
    item integer := $8;
BEGIN
    IF item IS NULL THEN
        SELECT I."RaftItem_Id" INTO item FROM "RaftItems" I
         WHERE I."Raft_Id" = $1 AND I."RaftItemType_Code" = $2 AND I."RaftItem_Name" = $3 AND I."Application_Id" IS NOT DISTINCT FROM $7;
        IF item IS NULL THEN
            INSERT INTO "RaftItems" ("Raft_Id", "RaftItemType_Code", "RaftItem_Name", "Application_Id") VALUES ($1, $2, $3, $7)
            RETURNING "RaftItem_Id" INTO item;
        END IF;
    END IF;

    UPDATE "RaftItems" I SET "Deleted_Indicator" = FALSE, "RaftItem_Name" = COALESCE($3, I."RaftItem_Name") WHERE I."RaftItem_Id" = item;
    INSERT INTO "RaftItemVersions" ("RaftItem_Id", "RaftItemVersion_Number", "Content_Bytes", "ModifiedOn_Date", "ModifiedBy_User_Name")
    SELECT item, COALESCE(max(V."RaftItemVersion_Number"), 0) + 1, $6, COALESCE($4, now()), COALESCE($5, "Session_GetUserName"())
      FROM "RaftItemVersions" V WHERE V."RaftItem_Id" = item;
    "RaftItem_Id" := item;
END $$;

CREATE PROCEDURE "Rafts_DeleteRaftItem"("RaftItem_Id" integer, "PurgeHistory_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF COALESCE($2, FALSE) THEN
        DELETE FROM "RaftItems" I WHERE I."RaftItem_Id" = $1;
    ELSE
        UPDATE "RaftItems" I SET "Deleted_Indicator" = TRUE WHERE I."RaftItem_Id" = $1;
    END IF;
END $$;

CREATE PROCEDURE "Rafts_DeleteRaftItemVersion"("RaftItem_Id" integer, "RaftItemVersion_Number" integer)
LANGUAGE sql AS $$ DELETE FROM "RaftItemVersions" V WHERE V."RaftItem_Id" = $1 AND V."RaftItemVersion_Number" = $2 $$;

CREATE PROCEDURE "Rafts_RenameRaftItem"("RaftItem_Id" integer, "RaftItem_Name" varchar)
LANGUAGE sql AS $$ UPDATE "RaftItems" I SET "RaftItem_Name" = $2 WHERE I."RaftItem_Id" = $1 $$;

CREATE FUNCTION "Rafts_GetRaftItemVersions"("RaftItem_Id" integer) RETURNS SETOF "RaftItemVersions"
LANGUAGE sql STABLE AS $$ SELECT * FROM "RaftItemVersions" V WHERE V."RaftItem_Id" = $1 ORDER BY V."RaftItemVersion_Number" DESC $$;

CREATE FUNCTION "Rafts_GetRaftItems"("Raft_Id" integer, "Application_Id" integer, "RaftItemType_Code" integer, "RaftItem_Name" varchar)
RETURNS SETOF "RaftItems_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "RaftItems_Extended" I
     WHERE ($1 IS NULL OR I."Raft_Id" = $1) AND I."Application_Id" IS NOT DISTINCT FROM $2
       AND ($3 IS NULL OR I."RaftItemType_Code" = $3) AND ($4 IS NULL OR I."RaftItem_Name" = $4)
     ORDER BY I."RaftItem_Name"
$$;

-- The application's own items and the raft's shared ones.
CREATE FUNCTION "Rafts_GetRaftItemsAccessibleToApplication"("Application_Id" integer, "Raft_Id" integer, "RaftItemType_Code" integer, "RaftItem_Name" varchar)
RETURNS SETOF "RaftItems_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "RaftItems_Extended" I
     WHERE (I."Application_Id" IS NULL OR I."Application_Id" = $1) AND ($2 IS NULL OR I."Raft_Id" = $2)
       AND ($3 IS NULL OR I."RaftItemType_Code" = $3) AND ($4 IS NULL OR I."RaftItem_Name" = $4)
     ORDER BY I."RaftItem_Name", I."Application_Id" NULLS LAST
$$;
