/*
 * Defines the APPDLD event, whose code and description repeat its attribute values, and reads the
 * Deployable_Name detail as a string.
 */
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Events
{
    [EventProperties("APPDLD", "Application Deployable Deleted")]
    public class ApplicationDeployableDeletedEvent : BuildMasterEvent
    {
        public static readonly string EventCode = "APPDLD";
        public static readonly string EventDescription = "Application Deployable Deleted";

        public string DeployableName => (string)this.GetDetail("Deployable_Name");
    }
}
