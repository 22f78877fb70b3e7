-- Start and log in: session user, configuration values, users and privileges, named users,
-- user directories, user settings, error log, cluster nodes and their messages, notifications.
-- Procedures that return rows or output values are functions (called as SELECT * FROM);
-- the others are procedures (called with CALL). Output parameters are INOUT and come back as
-- the function's columns, in order.

-- The user on whose behalf a connection works (set on connect by PostgresDatabaseContext).
CREATE PROCEDURE "Session_SetUserName"("User_Name" varchar)
LANGUAGE sql AS $$ SELECT set_config('buildmaster.user_name', $1, false) $$;

CREATE FUNCTION "Session_GetUserName"() RETURNS varchar
LANGUAGE sql STABLE AS $$ SELECT NULLIF(current_setting('buildmaster.user_name', true), '') $$;

CREATE FUNCTION "BuildMaster_GetCurrentDateTime"(INOUT "Current_Date" timestamptz)
LANGUAGE sql AS $$ SELECT now() $$;

-- Configuration values
CREATE FUNCTION "Configuration_GetConfiguration"() RETURNS SETOF "Configuration"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Configuration" ORDER BY "Key_Name" $$;

CREATE FUNCTION "Configuration_GetValue"("Key_Name" varchar) RETURNS SETOF "Configuration"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Configuration" C WHERE C."Scope_Name" = '' AND C."Key_Name" = $1 $$;

CREATE PROCEDURE "Configuration_SetValue"("Key_Name" varchar, "Value_Text" text)
LANGUAGE sql AS $$
    INSERT INTO "Configuration" ("Key_Name", "Value_Text") VALUES ($1, $2)
    ON CONFLICT ("Scope_Name", "Key_Name") DO UPDATE SET "Value_Text" = EXCLUDED."Value_Text"
$$;

-- Built-in users and groups
CREATE FUNCTION "Users_GetUsers"("User_Name" varchar) RETURNS SETOF "Users"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Users" U WHERE $1 IS NULL OR U."User_Name" = $1 ORDER BY U."User_Name" $$;

-- One user (the built-in directory's log-in reads it; its groups come from Users_GetUserGroups).
CREATE FUNCTION "Users_GetUser"("User_Name" varchar) RETURNS SETOF "Users"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Users" U WHERE U."User_Name" = $1 $$;

CREATE FUNCTION "Users_GetGroups"() RETURNS SETOF "Groups"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Groups" ORDER BY "Group_Name" $$;

CREATE FUNCTION "Users_GetUserGroups"("User_Name" varchar) RETURNS SETOF "UserGroups"
LANGUAGE sql STABLE AS $$ SELECT * FROM "UserGroups" UG WHERE $1 IS NULL OR UG."User_Name" = $1 ORDER BY UG."Group_Name" $$;

CREATE FUNCTION "Users_GetUsersInGroup"("Group_Name" varchar) RETURNS SETOF "Users"
LANGUAGE sql STABLE AS $$
    SELECT U.* FROM "Users" U JOIN "UserGroups" UG ON UG."User_Name" = U."User_Name"
     WHERE UG."Group_Name" = $1 ORDER BY U."User_Name"
$$;

CREATE PROCEDURE "Users_CreateGroup"("Group_Name" varchar)
LANGUAGE sql AS $$ INSERT INTO "Groups" VALUES ($1) ON CONFLICT DO NOTHING $$;

CREATE PROCEDURE "Users_DeleteGroup"("Group_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "Groups" G WHERE G."Group_Name" = $1 $$;

-- Groups_Xml: <Groups><Group>name</Group>...</Groups>; null leaves the user's groups as they are.
CREATE PROCEDURE "Users_CreateOrUpdateUser"("User_Name" varchar, "Display_Name" varchar, "Email_Address" varchar, "Groups_Xml" xml)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "Users" ("User_Name", "Display_Name", "Email_Address") VALUES ($1, $2, $3)
    ON CONFLICT ("User_Name") DO UPDATE SET "Display_Name" = EXCLUDED."Display_Name", "Email_Address" = EXCLUDED."Email_Address";

    IF $4 IS NOT NULL THEN
        DELETE FROM "UserGroups" UG WHERE UG."User_Name" = $1;
        INSERT INTO "Groups" ("Group_Name")
            SELECT DISTINCT g::varchar FROM unnest(xpath('//Group/text()', $4)) g ON CONFLICT DO NOTHING;
        INSERT INTO "UserGroups" ("User_Name", "Group_Name")
            SELECT DISTINCT $1, g::varchar FROM unnest(xpath('//Group/text()', $4)) g;
    END IF;
END $$;

CREATE PROCEDURE "Users_DeleteUser"("User_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "Users" U WHERE U."User_Name" = $1 $$;

CREATE PROCEDURE "Users_SetPassword"("User_Name" varchar, "Password_Bytes" bytea, "Salt_Bytes" bytea)
LANGUAGE sql AS $$
    UPDATE "Users" U SET "Password_Bytes" = $2, "Salt_Bytes" = $3, "LegacyPassword_Indicator" = FALSE WHERE U."User_Name" = $1
$$;

-- Named users (licensed user tracking)
CREATE FUNCTION "Security_GetNamedUser"("User_Name" varchar, "SetLastAccessed_Indicator" boolean) RETURNS SETOF "NamedUsers"
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $2 THEN
        UPDATE "NamedUsers" N SET "LastAccessed_Date" = now() WHERE N."User_Name" = $1;
    END IF;
    RETURN QUERY SELECT * FROM "NamedUsers" N WHERE N."User_Name" = $1;
END $$;

CREATE FUNCTION "Security_GetNamedUsers"() RETURNS SETOF "NamedUsers"
LANGUAGE sql STABLE AS $$ SELECT * FROM "NamedUsers" ORDER BY "User_Name" $$;

CREATE PROCEDURE "Security_AddNamedUser"("User_Name" varchar)
LANGUAGE sql AS $$ INSERT INTO "NamedUsers" ("User_Name", "LastAccessed_Date") VALUES ($1, now()) ON CONFLICT DO NOTHING $$;

CREATE PROCEDURE "Security_RemoveNamedUser"("User_Name" varchar)
LANGUAGE sql AS $$ DELETE FROM "NamedUsers" N WHERE N."User_Name" = $1 $$;

-- Tasks, roles and privileges
CREATE VIEW "RoleTasks_Extended" AS
SELECT R."Role_Id", R."Role_Name", R."Role_Description", T."Task_Id", T."Task_Name"
  FROM "Roles" R
       LEFT JOIN "RoleTasks" RT ON RT."Role_Id" = R."Role_Id"
       LEFT JOIN "Tasks" T ON T."Task_Id" = RT."Task_Id";

CREATE VIEW "Privileges_Extended" AS
SELECT P.*, R."Role_Name", AG."ApplicationGroup_Name", A."Application_Name", E."Environment_Name"
  FROM "Privileges" P
       JOIN "Roles" R ON R."Role_Id" = P."Role_Id"
       LEFT JOIN "ApplicationGroups" AG ON AG."ApplicationGroup_Id" = P."ApplicationGroup_Id"
       LEFT JOIN "Applications" A ON A."Application_Id" = P."Application_Id"
       LEFT JOIN "Environments" E ON E."Environment_Id" = P."Environment_Id";

CREATE FUNCTION "Security_GetTasks"() RETURNS SETOF "Tasks"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Tasks" ORDER BY "Task_Name" $$;

CREATE FUNCTION "Security_GetRoles"("Role_Id" integer) RETURNS SETOF "Roles"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Roles" R WHERE $1 IS NULL OR R."Role_Id" = $1 ORDER BY R."Role_Name" $$;

CREATE FUNCTION "Security_GetRoleTasks"("Role_Id" integer) RETURNS SETOF "RoleTasks_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "RoleTasks_Extended" RT WHERE $1 IS NULL OR RT."Role_Id" = $1 ORDER BY RT."Role_Name", RT."Task_Name" $$;

CREATE FUNCTION "Security_GetPrivileges"("PrincipalType_Code" char) RETURNS SETOF "Privileges_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Privileges_Extended" P WHERE $1 IS NULL OR P."PrincipalType_Code" = $1 ORDER BY P."Principal_Name" $$;

-- Tasks_Csv: the role's task ids, comma separated; it replaces the role's tasks.
CREATE FUNCTION "Security_CreateOrUpdateRole"("Role_Id" integer, "Role_Name" varchar, "Role_Description" text, "Tasks_Csv" text, OUT "Role_Id_Out" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "Roles" ("Role_Name", "Role_Description") VALUES ($2, $3) RETURNING "Role_Id" INTO "Role_Id_Out";
    ELSE
        UPDATE "Roles" R SET "Role_Name" = $2, "Role_Description" = $3 WHERE R."Role_Id" = $1;
        "Role_Id_Out" := $1;
    END IF;

    DELETE FROM "RoleTasks" RT WHERE RT."Role_Id" = "Role_Id_Out";
    INSERT INTO "RoleTasks" ("Role_Id", "Task_Id")
        SELECT DISTINCT "Role_Id_Out", trim(t)::integer FROM unnest(string_to_array($4, ',')) t WHERE trim(t) <> '';
END $$;

CREATE PROCEDURE "Security_DeleteRole"("Role_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Roles" R WHERE R."Role_Id" = $1 $$;

CREATE FUNCTION "Security_AddPrivilege"("Privilege_Id" integer, "Principal_Name" varchar, "PrincipalType_Code" char, "Role_Id" integer,
    "ApplicationGroup_Id" integer, "Application_Id" integer, "Environment_Id" integer, "PrivilegeType_Code" char, OUT "Privilege_Id_Out" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $1 IS NULL THEN
        INSERT INTO "Privileges" ("Principal_Name", "PrincipalType_Code", "Role_Id", "ApplicationGroup_Id", "Application_Id", "Environment_Id", "PrivilegeType_Code")
        VALUES ($2, $3, $4, $5, $6, $7, $8) RETURNING "Privilege_Id" INTO "Privilege_Id_Out";
    ELSE
        UPDATE "Privileges" P SET "Principal_Name" = $2, "PrincipalType_Code" = $3, "Role_Id" = $4, "ApplicationGroup_Id" = $5,
               "Application_Id" = $6, "Environment_Id" = $7, "PrivilegeType_Code" = $8
         WHERE P."Privilege_Id" = $1;
        "Privilege_Id_Out" := $1;
    END IF;
END $$;

CREATE PROCEDURE "Security_RemovePrivilege"("Privilege_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Privileges" P WHERE P."Privilege_Id" = $1 $$;

-- User directories and per-user settings
CREATE FUNCTION "UserDirectories_GetDirectories"() RETURNS SETOF "UserDirectories"
LANGUAGE sql STABLE AS $$ SELECT * FROM "UserDirectories" ORDER BY "UserDirectory_Id" $$;

CREATE FUNCTION "UserDirectories_CreateOrUpdateDirectory"("UserDirectory_Name" varchar, "UserDirectory_Configuration" xml, "Enabled_Indicator" boolean, INOUT "UserDirectory_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $4 IS NULL THEN
        INSERT INTO "UserDirectories" ("UserDirectory_Name", "UserDirectory_Configuration", "Enabled_Indicator")
        VALUES ($1, $2, COALESCE($3, TRUE)) RETURNING "UserDirectory_Id" INTO "UserDirectory_Id";
    ELSE
        UPDATE "UserDirectories" D SET "UserDirectory_Name" = $1, "UserDirectory_Configuration" = $2, "Enabled_Indicator" = COALESCE($3, D."Enabled_Indicator")
         WHERE D."UserDirectory_Id" = $4;
    END IF;
END $$;

CREATE PROCEDURE "UserDirectories_DeleteDirectory"("UserDirectory_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "UserDirectories" D WHERE D."UserDirectory_Id" = $1 $$;

CREATE PROCEDURE "UserDirectories_SetEnabled"("UserDirectory_Id" integer, "Enabled_Indicator" boolean)
LANGUAGE sql AS $$ UPDATE "UserDirectories" D SET "Enabled_Indicator" = $2 WHERE D."UserDirectory_Id" = $1 $$;

CREATE FUNCTION "UserConfiguration_GetUserConfiguration"("User_Name" varchar) RETURNS SETOF "UserConfiguration"
LANGUAGE sql STABLE AS $$ SELECT * FROM "UserConfiguration" U WHERE U."User_Name" = $1 $$;

CREATE PROCEDURE "UserConfiguration_SetValue"("User_Name" varchar, "Key_Name" varchar, "Value_Text" text)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF $3 IS NULL THEN
        DELETE FROM "UserConfiguration" U WHERE U."User_Name" = $1 AND U."Key_Name" = $2;
    ELSE
        INSERT INTO "UserConfiguration" VALUES ($1, $2, $3)
        ON CONFLICT ("User_Name", "Key_Name") DO UPDATE SET "Value_Text" = EXCLUDED."Value_Text";
    END IF;
END $$;

-- Error log
CREATE VIEW "LogMessages_Extended" AS SELECT * FROM "LogMessages";

CREATE PROCEDURE "LogMessages_AddMessage"("Message_Text" text, "Message_Level" integer, "Category_Name" varchar, "Details_Bytes" bytea,
    "Application_Id" integer, "EventListener_Id" integer, "Server_Id" integer, "ShowNotification_Indicator" boolean)
LANGUAGE sql AS $$
    INSERT INTO "LogMessages" ("Message_Text", "Message_Level", "Category_Name", "Details_Bytes", "Application_Id", "EventListener_Id", "Server_Id", "ShowNotification_Indicator")
    VALUES ($1, $2, $3, $4, $5, $6, $7, COALESCE($8, FALSE))
$$;

CREATE PROCEDURE "LogMessages_DeleteMessages"("LogMessage_Id" integer, "Category_Name" varchar)
LANGUAGE sql AS $$
    DELETE FROM "LogMessages" L WHERE ($1 IS NULL OR L."LogMessage_Id" = $1) AND ($2 IS NULL OR L."Category_Name" = $2)
$$;

CREATE FUNCTION "LogMessages_GetCategories"() RETURNS TABLE ("Category_Name" varchar)
LANGUAGE sql STABLE AS $$ SELECT DISTINCT L."Category_Name" FROM "LogMessages" L WHERE L."Category_Name" IS NOT NULL ORDER BY 1 $$;

CREATE FUNCTION "LogMessages_GetMessage"("LogMessage_Id" integer) RETURNS SETOF "LogMessages_Extended"
LANGUAGE sql STABLE AS $$ SELECT * FROM "LogMessages_Extended" L WHERE L."LogMessage_Id" = $1 $$;

CREATE FUNCTION "LogMessages_GetMessages"("Row_Count" integer, "Message_Level" integer, "Category_Name" varchar,
    "Application_Id" integer, "EventListener_Id" integer, "Server_Id" integer) RETURNS SETOF "LogMessages_Extended"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "LogMessages_Extended" L
     WHERE ($2 IS NULL OR L."Message_Level" >= $2)
       AND ($3 IS NULL OR L."Category_Name" = $3)
       AND ($4 IS NULL OR L."Application_Id" = $4)
       AND ($5 IS NULL OR L."EventListener_Id" = $5)
       AND ($6 IS NULL OR L."Server_Id" = $6)
     ORDER BY L."LogMessage_Id" DESC
     LIMIT $1
$$;

CREATE PROCEDURE "LogMessages_PurgeOldMessages"("Max_Count" integer)
LANGUAGE sql AS $$
    DELETE FROM "LogMessages" L WHERE L."LogMessage_Id" NOT IN
        (SELECT K."LogMessage_Id" FROM "LogMessages" K ORDER BY K."LogMessage_Id" DESC LIMIT $1)
$$;

-- Cluster nodes and the messages between them
CREATE FUNCTION "ClusterNodes_CreateOrUpdate"("Node_Name" varchar, "NodeType_Code" char, "Node_Configuration" xml, INOUT "ClusterNode_Id" integer)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "ClusterNodes" ("Node_Name", "NodeType_Code", "Node_Configuration") VALUES ($1, $2, $3)
    ON CONFLICT ("Node_Name", "NodeType_Code")
        DO UPDATE SET "Node_Configuration" = EXCLUDED."Node_Configuration", "LastCheckIn_Date" = now()
    RETURNING "ClusterNode_Id" INTO "ClusterNode_Id";
END $$;

-- A node checks in; it is primary when no other node of its type checked in within FailOver_Minutes.
CREATE FUNCTION "ClusterNodes_CheckPrimary"("Node_Name" varchar, "NodeType_Code" char, "FailOver_Minutes" integer, INOUT "Primary_Indicator" boolean)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    INSERT INTO "ClusterNodes" ("Node_Name", "NodeType_Code") VALUES ($1, $2)
    ON CONFLICT ("Node_Name", "NodeType_Code") DO UPDATE SET "LastCheckIn_Date" = now();

    IF NOT EXISTS (SELECT 1 FROM "ClusterNodes" N
                    WHERE N."NodeType_Code" = $2 AND N."Node_Name" <> $1 AND N."Primary_Indicator"
                      AND N."LastCheckIn_Date" > now() - make_interval(mins => COALESCE($3, 5))) THEN
        UPDATE "ClusterNodes" N SET "Primary_Indicator" = (N."Node_Name" = $1) WHERE N."NodeType_Code" = $2;
    END IF;

    SELECT N."Primary_Indicator" INTO "Primary_Indicator" FROM "ClusterNodes" N WHERE N."Node_Name" = $1 AND N."NodeType_Code" = $2;
END $$;

CREATE PROCEDURE "ClusterNodes_DeleteNode"("Node_Name" varchar, "NodeType_Code" char)
LANGUAGE sql AS $$ DELETE FROM "ClusterNodes" N WHERE N."Node_Name" = $1 AND N."NodeType_Code" = $2 $$;

CREATE FUNCTION "ClusterNodes_GetNodes"("NodeType_Code" char) RETURNS SETOF "ClusterNodes"
LANGUAGE sql STABLE AS $$ SELECT * FROM "ClusterNodes" N WHERE $1 IS NULL OR N."NodeType_Code" = $1 ORDER BY N."Node_Name" $$;

CREATE FUNCTION "NodeMessages_CreateMessage"("Source_ClusterNode_Id" integer, "Target_ClusterNode_Id" integer, "Message_Bytes" bytea,
    "ResponseTo_NodeMessage_Id" integer, "ResponseExpected_Indicator" boolean, INOUT "NodeMessage_Id" integer)
LANGUAGE sql AS $$
    INSERT INTO "NodeMessages" ("Source_ClusterNode_Id", "Target_ClusterNode_Id", "Message_Bytes", "ResponseTo_NodeMessage_Id", "ResponseExpected_Indicator")
    VALUES ($1, $2, $3, $4, COALESCE($5, FALSE))
    RETURNING "NodeMessage_Id"
$$;

CREATE FUNCTION "NodeMessages_BroadcastMessage"("Source_ClusterNode_Id" integer, "Message_Bytes" bytea, "ResponseExpected_Indicator" boolean, "NodeType_Code" char)
RETURNS SETOF "NodeMessages"
LANGUAGE sql AS $$
    INSERT INTO "NodeMessages" ("Source_ClusterNode_Id", "Target_ClusterNode_Id", "Message_Bytes", "ResponseExpected_Indicator")
    SELECT $1, N."ClusterNode_Id", $2, COALESCE($3, FALSE)
      FROM "ClusterNodes" N
     WHERE N."ClusterNode_Id" IS DISTINCT FROM $1 AND ($4 IS NULL OR N."NodeType_Code" = $4)
    RETURNING *
$$;

-- A node's waiting messages are handed over once: reading them removes them.
CREATE FUNCTION "NodeMessages_GetMessagesForNode"("Target_ClusterNode_Id" integer) RETURNS SETOF "NodeMessages"
LANGUAGE sql AS $$
    DELETE FROM "NodeMessages" M WHERE M."Target_ClusterNode_Id" = $1 RETURNING *
$$;

CREATE FUNCTION "NodeMessages_PurgeMessages"("Expiration_Date" timestamptz, INOUT "Deleted_Count" integer)
LANGUAGE sql AS $$
    WITH d AS (DELETE FROM "NodeMessages" M WHERE M."Created_Date" < $1 RETURNING 1) SELECT count(*)::integer FROM d
$$;

-- Notifications
CREATE PROCEDURE "Notifications_AddNotification"("Subject_Text" text, "Body_Text" text)
LANGUAGE sql AS $$ INSERT INTO "Notifications" ("Subject_Text", "Body_Text") VALUES ($1, $2) $$;

CREATE PROCEDURE "Notifications_DeleteNotification"("Notification_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "Notifications" N WHERE N."Notification_Id" = $1 $$;

CREATE FUNCTION "Notifications_GetNotification"("Notification_Id" integer) RETURNS SETOF "Notifications"
LANGUAGE sql STABLE AS $$ SELECT * FROM "Notifications" N WHERE N."Notification_Id" = $1 $$;

CREATE FUNCTION "Notifications_GetNotifications"("Row_Count" integer, "IncludeUnread_Indicator" boolean) RETURNS SETOF "Notifications"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "Notifications" N WHERE COALESCE($2, TRUE) OR N."Read_Indicator" ORDER BY N."Notification_Id" DESC LIMIT $1
$$;

CREATE PROCEDURE "Notifications_PurgeOldNotifications"("Max_Count" integer)
LANGUAGE sql AS $$
    DELETE FROM "Notifications" N WHERE N."Notification_Id" NOT IN
        (SELECT K."Notification_Id" FROM "Notifications" K ORDER BY K."Notification_Id" DESC LIMIT $1)
$$;

CREATE PROCEDURE "Notifications_SetReadIndicator"("Notification_Id" integer, "Read_Indicator" boolean)
LANGUAGE sql AS $$ UPDATE "Notifications" N SET "Read_Indicator" = $2 WHERE N."Notification_Id" = $1 $$;
