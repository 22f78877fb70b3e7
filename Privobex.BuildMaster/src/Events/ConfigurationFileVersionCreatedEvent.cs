/*
 * CFGNWV event; both accessors unbox ints: the file id from ConfigurationFile_Id and the new
 * version number from Version_Number.
 */
namespace Privobex.BuildMaster.Events
{
	[EventProperties("CFGNWV", "Configuration File Version Created")]
	public class ConfigurationFileVersionCreatedEvent : BuildMasterEvent
	{
		public int ConfigurationFileId => (int)this.GetDetail("ConfigurationFile_Id");

		public int VersionNumber => (int)this.GetDetail("Version_Number");

		public static readonly string EventCode = "CFGNWV";
		public static readonly string EventDescription = "Configuration File Version Created";
	}
}
