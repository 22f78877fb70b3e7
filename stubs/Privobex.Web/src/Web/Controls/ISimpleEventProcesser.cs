// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>A simple control that handles a named event its client script posts back, with the event's argument.</summary>
    public interface ISimpleEventProcesser
    {
        Task ProcessEventAsync(string eventName, string eventArgument);
    }
}
