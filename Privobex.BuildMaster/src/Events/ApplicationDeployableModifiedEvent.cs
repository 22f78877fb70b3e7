/*
 * Defines the APPMDD event and reads its Deployable_Id detail; the unboxing cast throws unless
 * that detail holds an int.
 */
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Events
{
    [EventProperties("APPMDD", "Application Deployable Modified")]
    public class ApplicationDeployableModifiedEvent : BuildMasterEvent
    {
        public static readonly string EventCode = "APPMDD";
        public static readonly string EventDescription = "Application Deployable Modified";

        public int DeployableId => (int)GetDetail("Deployable_Id");
    }
}
