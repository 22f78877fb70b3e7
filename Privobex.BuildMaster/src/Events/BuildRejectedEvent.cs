/*
 * BLDRJC event exposing the rejected build's number and release number as strings read from the
 * event details.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("BLDRJC", "Build Rejected")]
	public class BuildRejectedEvent : BuildMasterEvent
	{
		public string BuildNumber => (string)this.GetDetail("Build_Number");

		public string ReleaseNumber => (string)this.GetDetail("Release_Number");

		public static readonly string EventCode = "BLDRJC";
		public static readonly string EventDescription = "Build Rejected";
	}
}
