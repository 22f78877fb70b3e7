/*
 * APPNWV event; VariableName casts the Variable_Name detail, so a non-string value there throws
 * InvalidCastException.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("APPNWV", "Application Variable Created")]
	public class ApplicationVariableCreatedEvent : BuildMasterEvent
	{
		public string VariableName => (string)this.GetDetail("Variable_Name");

		public static readonly string EventCode = "APPNWV";
		public static readonly string EventDescription = "Application Variable Created";
	}
}
