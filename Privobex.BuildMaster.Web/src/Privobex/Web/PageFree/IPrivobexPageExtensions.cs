using Privobex.Web.Controls;

namespace Privobex.Web.PageFree
{
    /// <summary>
    /// Closing and redirecting for either kind of page (a <see cref="SimplePageBase"/> or a
    /// <see cref="PrivobexPageBase"/>), as the older pages call them.
    /// </summary>
    public static class IPrivobexPageExtensions
    {
        /// <summary>Closes the modal page (refreshing the page below when asked).</summary>
        public static void CloseModalWindow(this IPrivobexPage page, bool refreshParent = false)
        {
            var options = new CloseModalOptions { TriggerRefresh = refreshParent };
            if (page is SimplePageBase simplePage)
                simplePage.CloseModalOptions = options;
            else if (page is PrivobexPageBase pageBase)
                pageBase.CloseModalOptions = options;
            else
                throw new ArgumentException("The page can't be closed as a modal page.", nameof(page));
        }

        /// <summary>Redirects (302) and writes nothing more.</summary>
        public static void RedirectAndCompleteRequest(this IPrivobexPage page, string url)
        {
            if (page is SimplePageBase simplePage)
                simplePage.RedirectAndCompleteRequest(url);
            else
                page.Context.Response.RedirectAndCompleteRequest(url);
        }
    }
}
