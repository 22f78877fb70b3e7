/*
 * APPDLV event exposing Variable_Name; reading it before the factory supplies details throws
 * InvalidOperationException from GetDetail.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("APPDLV", "Application Variable Deleted")]
	public class ApplicationVariableDeletedEvent : BuildMasterEvent
	{
		public string VariableName => (string)this.GetDetail("Variable_Name");

		public static readonly string EventCode = "APPDLV";
		public static readonly string EventDescription = "Application Variable Deleted";
	}
}
