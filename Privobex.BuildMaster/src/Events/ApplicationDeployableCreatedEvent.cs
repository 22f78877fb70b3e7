/*
 * Defines the APPNWD event and reads its Deployable_Id detail; the unboxing cast throws unless
 * that detail holds an int.
 */
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Events
{
    [EventProperties("APPNWD", "Application Deployable Created")]
    public class ApplicationDeployableCreatedEvent : BuildMasterEvent
    {
        public static readonly string EventCode = "APPNWD";
        public static readonly string EventDescription = "Application Deployable Created";

        public int DeployableId => (int)GetDetail("Deployable_Id");
    }
}
