using Privobex.Data;

namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>
    /// What a dashboard (Dashboards.DashboardScope_Code) is drawn for: the system's list of
    /// applications, an application, a release of it or a build.
    /// </summary>
    [DbDataDomain]
    public static class DashboardScopes
    {
        public const string System = "S";
        public const string Application = "A";
        public const string Release = "R";
        public const string Build = "B";
    }
}
