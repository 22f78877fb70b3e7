-- The older environment list's reordering: an environment and the one it was swapped with trade display places.

CREATE PROCEDURE "Environments_ResequenceEnvironment"("Environment_Id" integer, "Swapped_Environment_Id" integer)
LANGUAGE sql AS $$
    UPDATE "Environments" E SET "Display_Sequence" = S."Display_Sequence"
      FROM (SELECT O."Environment_Id", O."Display_Sequence" FROM "Environments" O WHERE O."Environment_Id" IN ($1, $2)) S
     WHERE E."Environment_Id" IN ($1, $2) AND S."Environment_Id" <> E."Environment_Id"
$$;
