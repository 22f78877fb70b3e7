namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The legacy script, then its parameters, then its ambient variables.</summary>
    private static string[] Scripts_GetScript =>
    [
"""
SELECT *
  FROM "Scripts_Extended"
 WHERE "Script_Id" = "@Script_Id";
""",
"""
SELECT *
  FROM "ScriptParameters"
 WHERE "Script_Id" = "@Script_Id"
 ORDER BY "Parameter_Name";
""",
"""
SELECT *
  FROM "ScriptVariables"
 WHERE "Script_Id" = "@Script_Id"
 ORDER BY "ScriptVariable_Name";
"""
    ];
}
