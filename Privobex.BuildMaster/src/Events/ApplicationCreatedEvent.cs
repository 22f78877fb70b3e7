/*
 * APPNEW event with no detail accessors; the factory finds it through its EventProperties code.
 */
namespace Privobex.BuildMaster.Events
{
    [EventProperties("APPNEW", "Application Created")]
    public class ApplicationCreatedEvent : BuildMasterEvent
    {
        public static readonly string EventCode = "APPNEW";
        public static readonly string EventDescription = "Application Created";
    }
}
