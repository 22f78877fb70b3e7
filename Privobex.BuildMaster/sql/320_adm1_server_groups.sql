-- Server groups and pools (the older way to run an action on several servers): a Servers row whose
-- ServerType_Code is G (group) or P (pool), and the servers it contains.

CREATE TABLE "ServerGroupServers" (
    "ServerGroup_Id" integer NOT NULL REFERENCES "Servers" ON DELETE CASCADE,
    "Server_Id" integer NOT NULL REFERENCES "Servers" ON DELETE CASCADE,
    PRIMARY KEY ("ServerGroup_Id", "Server_Id")
);

-- The servers in a group, by name; inactive ones only when asked for.
CREATE FUNCTION "Servers_GetServersInGroup"("ServerGroup_Id" integer, "IncludeInactive_Indicator" boolean) RETURNS SETOF "Servers"
LANGUAGE sql STABLE AS $$
    SELECT S.* FROM "Servers" S JOIN "ServerGroupServers" G ON G."Server_Id" = S."Server_Id"
     WHERE G."ServerGroup_Id" = $1 AND (S."Active_Indicator" OR COALESCE($2, FALSE))
     ORDER BY S."Server_Name"
$$;

-- Replaces the servers of a group with those in the list (ids separated by commas).
CREATE PROCEDURE "Environments_UpdateServerGroupServers"("ServerGroup_Id" integer, "ServerIds_Csv" text)
LANGUAGE sql AS $$
    DELETE FROM "ServerGroupServers" G WHERE G."ServerGroup_Id" = $1;
    INSERT INTO "ServerGroupServers" ("ServerGroup_Id", "Server_Id")
        SELECT DISTINCT $1, trim(x)::integer FROM unnest(string_to_array($2, ',')) x WHERE trim(x) <> '';
$$;

-- Sets whether the server is a plain server (S), a group (G) or a pool (P).
CREATE PROCEDURE "Servers_SetServerType"("Server_Id" integer, "ServerType_Code" char(1))
LANGUAGE sql AS $$ UPDATE "Servers" S SET "ServerType_Code" = $2 WHERE S."Server_Id" = $1 $$;
