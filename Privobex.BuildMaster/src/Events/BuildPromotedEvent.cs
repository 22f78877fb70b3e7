/*
 * BLDPMT event giving the promoted build's number, release number and pipeline stage name from the
 * detail dictionary.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BLDPMT", "Build Promoted")]
    public class BuildPromotedEvent : BuildMasterEvent
    {
        public string BuildNumber => (string)this.GetDetail("Build_Number");

        /// <summary>
        /// Read from the PipelineStage_Name key; a missing key throws from the dictionary lookup.
        /// </summary>
        public string PipelineStageName => (string)this.GetDetail("PipelineStage_Name");

        public string ReleaseNumber => (string)this.GetDetail("Release_Number");

        public static readonly string EventCode = "BLDPMT";
        public static readonly string EventDescription = "Build Promoted";
    }
}
