/*
 * BLDPRU event identifying which promotion requirement of a build's pipeline stage had its status
 * set.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BLDPRU", "Build Promotion Requirement Status Set")]
    public class BuildPromotionRequirementStatusSetEvent : BuildMasterEvent
    {
        public string BuildNumber => (string)this.GetDetail("Build_Number");

        public string PipelineStageName => (string)this.GetDetail("PipelineStage_Name");

        /// <summary>
        /// PromotionRequirement_Sequence is unboxed as int; a null or differently typed value
        /// throws when read.
        /// </summary>
        public int PromotionRequirementSequence => (int)this.GetDetail("PromotionRequirement_Sequence");

        public string ReleaseNumber => (string)this.GetDetail("Release_Number");

        public static readonly string EventCode = "BLDPRU";
        public static readonly string EventDescription = "Build Promotion Requirement Status Set";
    }
}
