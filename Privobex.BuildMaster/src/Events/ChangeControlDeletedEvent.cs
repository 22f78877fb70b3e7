/*
 * CCTDEL event with no typed accessors; any details are read through GetDetail or GetDetails.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("CCTDEL", "Change Control Deleted")]
    public class ChangeControlDeletedEvent : BuildMasterEvent
    {
        public static readonly string EventCode = "CCTDEL";
        public static readonly string EventDescription = "Change Control Deleted";
    }
}
