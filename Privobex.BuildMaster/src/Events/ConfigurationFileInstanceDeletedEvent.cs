/*
 * CFGDLI event with the same ConfigurationFile_Id and Instance_Name details as the instance
 * created and updated events.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("CFGDLI", "Configuration File Instance Deleted")]
	public class ConfigurationFileInstanceDeletedEvent : BuildMasterEvent
	{
		public int ConfigurationFileId => (int)this.GetDetail("ConfigurationFile_Id");

		public string InstanceName => (string)this.GetDetail("Instance_Name");

		public static readonly string EventCode = "CFGDLI";
		public static readonly string EventDescription = "Configuration File Instance Deleted";
	}
}
