/*
 * CFGMDI event; ConfigurationFileId and InstanceName are looked up in the detail dictionary on
 * every access, with no caching.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("CFGMDI", "Configuration File Instance Updated")]
	public class ConfigurationFileInstanceUpdatedEvent : BuildMasterEvent
	{
		public int ConfigurationFileId => (int)this.GetDetail("ConfigurationFile_Id");

		public string InstanceName => (string)this.GetDetail("Instance_Name");

		public static readonly string EventCode = "CFGMDI";
        public static readonly string EventDescription = "Configuration File Instance Updated";
	}
}
