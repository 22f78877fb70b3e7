// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Reflection;

namespace Privobex.Web.PageFree
{
    public static class PrivobexPageExtensions
    {
        /// <summary>Whether the page is shown in a modal dialog ([ModalPage]).</summary>
        public static bool IsModal(this IPrivobexPage page) => page.GetType().GetCustomAttribute<ModalPageAttribute>(true) != null;

        /// <summary>Whether the request asks for one element of the page only (the inedojq-partialrender header).</summary>
        public static bool IsPartialRender(this IPrivobexPage page) => !string.IsNullOrEmpty(page.Context?.Request.Headers["inedojq-partialrender"]);
    }
}
