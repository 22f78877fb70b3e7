/*
 * CFGDEL event; the deleted file is named by the ConfigurationFile_Name string detail, not by an
 * id as in most other file events.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("CFGDEL", "Configuration File Deleted")]
	public class ConfigurationFileDeletedEvent : BuildMasterEvent
	{
		public string ConfigurationFileName => (string)this.GetDetail("ConfigurationFile_Name");

		public static readonly string EventCode = "CFGDEL";
		public static readonly string EventDescription = "Configuration File Deleted";
	}
}
