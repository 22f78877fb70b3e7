/*
 * CFGMOD event exposing the modified configuration file's id, unboxed from ConfigurationFile_Id
 * whenever the property is read.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("CFGMOD", "Configuration File Modified")]
    public class ConfigurationFileModifiedEvent : BuildMasterEvent
    {
        public int ConfigurationFileId => (int)this.GetDetail("ConfigurationFile_Id");

        public static readonly string EventCode = "CFGMOD";
        public static readonly string EventDescription = "Configuration File Modified";
    }
}
