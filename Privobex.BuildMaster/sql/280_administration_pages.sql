-- Extension configuration profiles and variable declarations as the administration pages read and delete them.

-- The profiles of a configurer (of every configurer for a null name), the default first.
CREATE FUNCTION "ExtensionConfiguration_GetConfigurations"("ExtensionConfigurer_Name" varchar)
RETURNS SETOF "ExtensionConfigurations"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ExtensionConfigurations" C
     WHERE $1 IS NULL OR C."ExtensionConfigurer_Name" = $1
     ORDER BY C."ExtensionConfigurer_Name", C."Default_Indicator" DESC, C."Profile_Name"
$$;

CREATE FUNCTION "ExtensionConfiguration_GetConfigurationById"("ExtensionConfiguration_Id" integer)
RETURNS SETOF "ExtensionConfigurations"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "ExtensionConfigurations" C WHERE C."ExtensionConfiguration_Id" = $1
$$;

CREATE PROCEDURE "ExtensionConfiguration_DeleteConfiguration"("ExtensionConfiguration_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "ExtensionConfigurations" C WHERE C."ExtensionConfiguration_Id" = $1 $$;

CREATE FUNCTION "Variables_GetVariableDeclaration"("VariableDeclaration_Id" integer)
RETURNS SETOF "VariableDeclarations"
LANGUAGE sql STABLE AS $$
    SELECT * FROM "VariableDeclarations" D WHERE D."VariableDeclaration_Id" = $1
$$;

CREATE PROCEDURE "Variables_DeleteVariableDeclaration"("VariableDeclaration_Id" integer)
LANGUAGE sql AS $$ DELETE FROM "VariableDeclarations" D WHERE D."VariableDeclaration_Id" = $1 $$;
