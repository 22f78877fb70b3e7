/*
 * BLDUNA event describing a removed approval by its description, build, pipeline stage and release
 * rather than by an id.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BLDUNA", "Build Approval Removed")]
    public class BuildApprovalRemovedEvent : BuildMasterEvent
    {
        /// <summary>
        /// Each accessor looks its key up on every read with no caching, so a missing key throws at
        /// read time.
        /// </summary>
        public string ApprovalDescription => (string)this.GetDetail("Approval_Description");

        public string BuildNumber => (string)this.GetDetail("Build_Number");

        public string PipelineStageName => (string)this.GetDetail("PipelineStage_Name");

        public string ReleaseNumber => (string)this.GetDetail("Release_Number");

        public static readonly string EventCode = "BLDUNA";
        public static readonly string EventDescription = "Build Approval Removed";
    }
}
