namespace Privobex.BuildMaster.Events
{
    [EventProperties("EXCFAL", "Execution Failed")]
    public class ExecutionFailedEvent : BuildMasterEvent
    {
        public int ExecutionId => (int)this.GetDetail("Execution_Id");

        public static readonly string EventCode = "EXCFAL";
        public static readonly string EventDescription = "Execution Failed";
    }
}
