/*
 * CFGDPL event; its single accessor gives the deployment record's id from
 * ConfigurationFileDeployment_Id, not the configuration file's id.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("CFGDPL", "Configuration File Deployed")]
    public class ConfigurationFileDeployedEvent : BuildMasterEvent
    {
        public int ConfigurationFileDeploymentId => (int)this.GetDetail("ConfigurationFileDeployment_Id");

        public static readonly string EventCode = "CFGDPL";
        public static readonly string EventDescription = "Configuration File Deployed";
    }
}
