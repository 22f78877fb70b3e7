/*
 * APPMOD event carrying no typed details; its detail dictionary is reachable only through
 * GetDetail and GetDetails.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("APPMOD", "Application Modified")]
    public class ApplicationModifiedEvent : BuildMasterEvent
    {
        public static readonly string EventCode = "APPMOD";
        public static readonly string EventDescription = "Application Modified";
    }
}
