/*
 * APPMDV event; VariableName reads Variable_Name, the same detail key the create and delete
 * variable events use.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("APPMDV", "Application Variable Updated")]
	public class ApplicationVariableUpdatedEvent : BuildMasterEvent
	{
		public string VariableName => (string)this.GetDetail("Variable_Name");

		public static readonly string EventCode = "APPMDV";
		public static readonly string EventDescription = "Application Variable Updated";
	}
}
