/*
 * CCTPRF event carrying two ids: the change control itself and this particular performance of it,
 * each unboxed as int from its own key.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("CCTPRF", "Change Control Performed")]
    public class ChangeControlPerformedEvent : BuildMasterEvent
    {
        public int ChangeControlId => (int)this.GetDetail("ChangeControl_Id");

        public int ChangeControlPerformanceId => (int)this.GetDetail("ChangeControlPerformance_Id");

        public static readonly string EventCode = "CCTPRF";
        public static readonly string EventDescription = "Change Control Performed";
    }
}
