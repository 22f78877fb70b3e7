// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.PageFree
{
    /// <summary>How a modal page closes: arguments handed to the page below, a URL it goes to, or a refresh.</summary>
    public sealed class CloseModalOptions
    {
        public object CloseModalArgs { get; set; }
        public string RedirectParentUrl { get; set; }
        public bool TriggerRefresh { get; set; }
    }
}
