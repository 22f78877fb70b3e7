/*
 * BSHMOD event exposing the modified schedule's id from the Schedule_Id detail; the value must be
 * a boxed int.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BSHMOD", "Build Schedule Modified")]
    public class BuildScheduleModifiedEvent : BuildMasterEvent
    {
        public int ScheduleId => (int)this.GetDetail("Schedule_Id");

        public static readonly string EventCode = "BSHMOD";
        public static readonly string EventDescription = "Build Schedule Modified";
    }
}
