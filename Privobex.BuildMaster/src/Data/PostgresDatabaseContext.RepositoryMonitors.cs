namespace Privobex.BuildMaster.Data;

public partial class PostgresDatabaseContext
{
    /// <summary>The monitor, then the last commit it saw on each branch.</summary>
    private static string[] RepositoryMonitors_GetRepositoryMonitor =>
    [
"""
SELECT *
  FROM "RepositoryMonitors_Extended"
 WHERE "RepositoryMonitor_Id" = "@RepositoryMonitor_Id";
""",
"""
SELECT *
  FROM "RepositoryMonitorStates"
 WHERE "RepositoryMonitor_Id" = "@RepositoryMonitor_Id"
 ORDER BY "Branch_Name";
"""
    ];
}
