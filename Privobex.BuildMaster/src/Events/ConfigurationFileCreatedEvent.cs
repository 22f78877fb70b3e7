/*
 * CFGNEW event; ConfigurationFileId unboxes the ConfigurationFile_Id detail and throws if it holds
 * anything but an int.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("CFGNEW", "Configuration File Created")]
	public class ConfigurationFileCreatedEvent : BuildMasterEvent
	{
		public int ConfigurationFileId => (int)this.GetDetail("ConfigurationFile_Id");

		public static readonly string EventCode = "CFGNEW";
		public static readonly string EventDescription = "Configuration File Created";
	}
}
