/*
 * CCTNEW event; ChangeControlId unboxes ChangeControl_Id, so a missing key or a non-int value
 * throws when read.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("CCTNEW", "Change Control Created")]
    public class ChangeControlCreatedEvent : BuildMasterEvent
    {
        public int ChangeControlId => (int)this.GetDetail("ChangeControl_Id");

        public static readonly string EventCode = "CCTNEW";
        public static readonly string EventDescription = "Change Control Created";
    }
}
