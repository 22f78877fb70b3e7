namespace Privobex.BuildMaster.Events
{
    [EventProperties("EXCCMP", "Execution Completed")]
    public class ExecutionCompleteEvent : BuildMasterEvent
    {
        public int ExecutionId => (int)this.GetDetail("Execution_Id");

        public static readonly string EventCode = "EXCCMP";
        public static readonly string EventDescription = "Execution Completed";
    }
}
