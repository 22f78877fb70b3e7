/*
 * BLDAPR event; ApprovalId unboxes Approval_Id, so the stored value must be a boxed int, not null
 * or a long.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BLDAPR", "Build Approval Added")]
    public class BuildApprovalAddedEvent : BuildMasterEvent
    {
        public int ApprovalId => (int)this.GetDetail("Approval_Id");

        public static readonly string EventCode = "BLDAPR";
        public static readonly string EventDescription = "Build Approval Added";
    }
}
