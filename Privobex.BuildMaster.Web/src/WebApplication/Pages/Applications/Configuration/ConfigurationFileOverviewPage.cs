/*
 * Renders the configuration files overview for one application under the assets tabs, with the
 * config files tab selected. CreateChildControls sets the title from the application name, then
 * checks the view privilege for this application. Users who hold it see a ConfigFileList, others
 * see an info message, and either one is placed beneath the tabs inside the content container.
 */
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.ConfigFiles;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.Security;
using Privobex.Web.Controls;
using static Privobex.Web.Controls.Ajax;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Configuration
{
    [ApplicationCanonicalUrl("/configuration-files")]
    internal sealed class ConfigurationFileOverviewPage : ApplicationPageBase
    {
        /// <summary>
        /// The deployment history page uses this for its banner link back here.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<ConfigurationFileOverviewPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // The title is built at render time from the application name rather than set by an
            // attribute.
            Title = ApplicationName + " Configuration Files";

            object content;
            if (WebUserContext.CanPerformTask(BuildMasterSecuredTask.ConfigurationFilesViewInstance, applicationId: this.ApplicationId))
            {
                // Whether deployables are shown follows the legacy deployables setting.
                content = new ConfigFileList { ApplicationId = this.ApplicationId, ShowDeployables = Privobex.BuildMaster.BuildMasterConfig.Legacy.Deployables };
            }
            else
            {
                content = InfoBox.Info(new P("You do not have the ConfigurationFiles_ViewInstance privilege for this application."));
            }

            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer
                (
                    new ApplicationAssetsTabs(ApplicationAssetsTabs.SelectedTab.ConfigFiles, this.ApplicationId),
                    content
                )
            );
        }
    }
}
