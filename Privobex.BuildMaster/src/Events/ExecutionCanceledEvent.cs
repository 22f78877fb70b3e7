namespace Privobex.BuildMaster.Events
{
    [EventProperties("EXCCAN", "Execution Canceled")]
    public class ExecutionCanceledEvent : BuildMasterEvent
    {
        public int ExecutionId => (int)this.GetDetail("Execution_Id");

        public static readonly string EventCode = "EXCCAN";
        public static readonly string EventDescription = "Execution Canceled";
    }
}
