namespace Privobex.BuildMaster.Events
{
    [EventProperties("RELDPL", "Release Deployed")]
    public class ReleaseDeployedEvent : BuildMasterEvent
    {
        public string ReleaseNumber => (string)this.GetDetail("Release_Number");

        public static readonly string EventCode = "RELDPL";
        public static readonly string EventDescription = "Release Deployed";
    }
}
