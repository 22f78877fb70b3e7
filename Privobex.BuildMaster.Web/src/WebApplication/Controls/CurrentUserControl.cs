/*
 * Writes a bullet separator followed by the signed-in user's name, or "Not logged in", for the
 * current request. A single shared instance serves every caller because it holds no state and
 * reads HttpContext.Current on each call.
 */
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class CurrentUserControl : ISimpleControl
    {
        public static readonly CurrentUserControl Instance = new CurrentUserControl();

        private CurrentUserControl() { }

        public void WriteHtml(SlimHtmlTextWriter writer)
        {
            writer.Write("&nbsp;&bull; ");

            var context = System.Web.HttpContext.Current;
            // Outside a request only the separator is written.
            if (context == null) return;

            string name = context.User?.Identity?.Name;
            if (!(context.User is AnonymousPrincipal) && !string.IsNullOrEmpty(name))
            {
                // The name is HTML-encoded before being written into the page.
                writer.Write("Logged in as: " + System.Web.HttpUtility.HtmlEncode(name));
            }
            else
            {
                writer.Write("Not logged in");
            }
        }
    }
}
