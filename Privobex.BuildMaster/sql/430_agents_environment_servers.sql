-- The older environment and server group pages: a server added to or removed from an environment,
-- or a group, one at a time (AddRemove_Indicator true adds, false removes).

CREATE PROCEDURE "Environments_AddOrRemoveServer"("Server_Id" integer, "Environment_Id" integer, "AddRemove_Indicator" boolean)
LANGUAGE plpgsql AS $$
BEGIN
    IF $3 THEN
        INSERT INTO "EnvironmentServers" ("Environment_Id", "Server_Id") VALUES ($2, $1) ON CONFLICT DO NOTHING;
    ELSE
        DELETE FROM "EnvironmentServers" E WHERE E."Environment_Id" = $2 AND E."Server_Id" = $1;
    END IF;
END $$;

CREATE PROCEDURE "Environments_AddOrRemoveServerFromGroup"("Server_Id" integer, "ServerGroup_Id" integer, "AddRemove_Indicator" boolean)
LANGUAGE plpgsql AS $$
BEGIN
    IF $3 THEN
        INSERT INTO "ServerGroupServers" ("ServerGroup_Id", "Server_Id") VALUES ($2, $1) ON CONFLICT DO NOTHING;
    ELSE
        DELETE FROM "ServerGroupServers" G WHERE G."ServerGroup_Id" = $2 AND G."Server_Id" = $1;
    END IF;
END $$;
