-- The action groups that several deployment plans share: the shared action group page reads a group with the
-- plans' links to it (Plans_GetActionGroup, a script in PostgresDatabaseContext.actions.cs) and sets its
-- properties for every plan that links it.

-- Sets an action group's name, description, predicate and default server (DB.Plans_UpdateActionGroup).
CREATE PROCEDURE "Plans_UpdateSharedActionGroup"("ActionGroup_Id" integer, "ActionGroup_Name" varchar, "ActionGroup_Description" text,
    "Predicate_Configuration" text, "Server_Id" integer, "Server_Variable_Name" varchar)
LANGUAGE sql AS $$
    UPDATE "ActionGroups"
       SET "ActionGroup_Name" = $2, "ActionGroup_Description" = $3, "Predicate_Configuration" = $4,
           "Server_Id" = $5, "Server_Variable_Name" = $6
     WHERE "ActionGroup_Id" = $1
$$;
