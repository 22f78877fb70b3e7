/*
 * BSHDEL event; the deleted schedule is given by its Schedule_Name string, whereas the create and
 * modify events carry Schedule_Id.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BSHDEL", "Build Schedule Deleted")]
    public class BuildScheduleDeletedEvent : BuildMasterEvent
    {
        public string ScheduleName => (string)this.GetDetail("Schedule_Name");

        public static readonly string EventCode = "BSHDEL";
        public static readonly string EventDescription = "Build Schedule Deleted";
    }
}
