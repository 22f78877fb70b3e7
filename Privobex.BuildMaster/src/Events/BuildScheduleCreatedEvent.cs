/*
 * BSHNEW event; ScheduleId unboxes the Schedule_Id detail, which must hold an int.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BSHNEW", "Build Schedule Created")]
    public class BuildScheduleCreatedEvent : BuildMasterEvent
    {
        public int ScheduleId => (int)this.GetDetail("Schedule_Id");

        public static readonly string EventCode = "BSHNEW";
        public static readonly string EventDescription = "Build Schedule Created";
    }
}
