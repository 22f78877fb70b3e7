// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Web.UI;
using Privobex.Web.ClientResources;

namespace Privobex.Web.PageFree
{
    /// <summary>A WebForms page's own style sheet, kept beside its source ("/pages/home.cs.css"), served from the page's assembly.</summary>
    public static class PageSideBySideExtensions
    {
        public static StylesheetResource GetSideBySideStyleSheetResource(this Page page)
            => new StylesheetResource(page.GetType().Assembly, SideBySide.SideBySideExtensions.GetResourcePath(page.GetType()) + ".css");
    }
}
