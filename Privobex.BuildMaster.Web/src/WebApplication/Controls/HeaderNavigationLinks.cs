using Privobex.BuildMaster.WebApplication.Controls;
using Privobex.Web;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    /// <summary>
    /// The navigation links in the header of the data-bound pages' template: the top navigation bar
    /// that the other pages show.
    /// </summary>
    internal sealed class HeaderNavigationLinks : ISimpleControl
    {
        public void WriteHtml(SlimHtmlTextWriter writer) => new TopNavigationBar().WriteHtml(writer);
    }
}
