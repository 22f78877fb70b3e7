/*
 * BLDCPP event with the same three string details as the build promoted event.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("BLDCPP", "Build Promotion Completed")]
	public class BuildPromotionCompletedEvent : BuildMasterEvent
	{
		public string BuildNumber => (string)this.GetDetail("Build_Number");
		public string PipelineStageName => (string)this.GetDetail("PipelineStage_Name");
		public string ReleaseNumber => (string)this.GetDetail("Release_Number");

		/// <summary>
		/// The base class reads this code when it builds its list of workflow-only events.
		/// </summary>
		public static readonly string EventCode = "BLDCPP";
		public static readonly string EventDescription = "Build Promotion Completed";
	}
}
