namespace Privobex.BuildMaster.Events
{
    /// <summary>
    /// CCTMOD event exposing the modified change control's id, unboxed from the ChangeControl_Id
    /// detail on each read.
    /// </summary>
    [EventProperties("CCTMOD", "Change Control Modified")]
    public class ChangeControlModifiedEvent : BuildMasterEvent
    {
        public int ChangeControlId => (int)this.GetDetail("ChangeControl_Id");

        public static readonly string EventCode = "CCTMOD";
        public static readonly string EventDescription = "Change Control Modified";
    }
}
