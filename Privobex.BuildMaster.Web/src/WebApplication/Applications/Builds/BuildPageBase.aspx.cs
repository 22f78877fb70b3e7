/*
 * Base for build pages: keeps release page behavior and files each subclass under the Builds
 * navigation category.
 */
using Privobex.BuildMaster.Web.WebApplication.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [ApplicationNavigationCategory(WebApplication.Controls.CoreLayout.PrimaryApplicationNavigationCategory.Builds)]
    public abstract class BuildPageBase : ReleasePageBase
    {
        /// <summary>
        /// Raw query-string value, null when absent; virtual so derived pages may override it.
        /// </summary>
        protected virtual string BuildNumber { get { return this.Request.QueryString["buildNumber"]; } }
    }
}
