// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Controls
{
    /// <summary>The library's layouts.</summary>
    public static class FauxMasterPages
    {
        private static readonly Lazy<FauxMasterPage> popupWindowPage = new Lazy<FauxMasterPage>(() => FauxMasterPage.LoadResource(typeof(FauxMasterPages).Assembly, "PopupWindowPage.html"));

        /// <summary>The layout of a page shown in a pop-up window.</summary>
        public static FauxMasterPage PopupWindowPage => popupWindowPage.Value;
    }
}
