namespace Privobex.BuildMaster.Events
{
    [EventProperties("SRVERR", "Server Error")]
    public class ServerErrorEvent : BuildMasterEvent
    {
        public int ServerId => (int)this.GetDetail("Server_Id");

        public static readonly string EventCode = "SRVERR";
        public static readonly string EventDescription = "Server Error";
    }
}
