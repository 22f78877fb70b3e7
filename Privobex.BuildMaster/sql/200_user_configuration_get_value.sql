-- A user's configuration value, given back in its Value_Text argument (null when the user has none)
CREATE FUNCTION "UserConfiguration_GetValue"("User_Name" varchar, "Key_Name" varchar, INOUT "Value_Text" text)
LANGUAGE sql STABLE AS $$
    SELECT U."Value_Text" FROM "UserConfiguration" U WHERE U."User_Name" = $1 AND U."Key_Name" = $2
$$;
