namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The change control, then its environments.</summary>
    private static string[] ChangeControls_GetChangeControl =>
    [
"""
SELECT *
  FROM "ChangeControls_Extended"
 WHERE "ChangeControl_Id" = "@ChangeControl_Id";
""",
"""
SELECT *
  FROM "ChangeControlEnvironments_Extended"
 WHERE "ChangeControl_Id" = "@ChangeControl_Id"
 ORDER BY "Environment_Name";
"""
    ];
}
