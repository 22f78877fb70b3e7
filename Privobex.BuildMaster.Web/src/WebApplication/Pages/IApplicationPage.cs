/*
 * Exposes the application a page belongs to and its optional navigation category.
 */
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;

namespace Privobex.BuildMaster.Web.WebApplication.Pages
{
    public interface IApplicationPage
    {
        PrimaryApplicationNavigationCategory? ApplicationNavigationCategory { get; }
        int ApplicationId { get; }
    }
}
