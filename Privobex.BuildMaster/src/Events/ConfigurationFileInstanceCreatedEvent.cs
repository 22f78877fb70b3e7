/*
 * CFGNWI event naming the configuration file by id and the instance by name; the id must be a
 * boxed int in the details.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("CFGNWI", "Configuration File Instance Created")]
	public class ConfigurationFileInstanceCreatedEvent : BuildMasterEvent
	{
		public int ConfigurationFileId => (int)this.GetDetail("ConfigurationFile_Id");

		public string InstanceName => (string)this.GetDetail("Instance_Name");

		public static readonly string EventCode = "CFGNWI";
		public static readonly string EventDescription = "Configuration File Instance Created";
	}
}
