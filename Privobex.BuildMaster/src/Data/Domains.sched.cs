namespace Privobex.BuildMaster.Data;

public static partial class Domains
{
    /// <summary>
    /// The kinds of build schedule (BuildSchedules.Schedule_Type): recurring (the scheduled build
    /// dispatcher runs it when due), triggered by a commit under a source control path, or
    /// triggered by a request to its URL.
    /// </summary>
    public static class BuildScheduleTypes
    {
        public const string Recurring = "Recurring";
        public const string ScmTriggered = "SCMTriggered";
        public const string UrlTriggered = "URLTriggered";
    }
}
