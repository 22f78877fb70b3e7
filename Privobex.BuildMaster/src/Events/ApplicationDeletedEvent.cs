/*
 * APPDEL event; ApplicationName reads the Application_Name detail, and a null stored value comes
 * back as null.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("APPDEL", "Application Deleted")]
	public class ApplicationDeletedEvent : BuildMasterEvent
	{
		public string ApplicationName => (string)this.GetDetail("Application_Name");

		public static readonly string EventCode = "APPDEL";
		public static readonly string EventDescription = "Application Deleted";
	}
}
