/*
 * Lists the source control providers so the user can pick one to start a source-control-triggered
 * build for the current application, shown as a modal and gated on the build-create task.
 * CreateChildControls loads the source control providers once and reuses that collection for both
 * the empty check and the pick list. Each list item links to ScmTriggeredBuildPage with the
 * current ApplicationId and the chosen provider's Provider_Id. A close-modal button sits below the
 * list.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [SecuredTaskRequired(BuildMasterSecuredTask.BuildsCreate)]
    [PageTitle("Select a Source Control Provider")]
    [ApplicationCanonicalUrl("/builds/select-scm")]
    [Tag("source-control")]
    internal sealed class SelectSourceControlProviderPage : ApplicationPageBase
    {
        /// <summary>
        /// Produces this page's URL for the given application id by way of the shared BuildBaseUrl
        /// helper.
        /// </summary>
        public static string BuildUrl(int applicationId) => BuildBaseUrl<SelectSourceControlProviderPage>(applicationId);

        protected override void CreateChildControls()
        {
            var providers = DB.Providers_GetProviders(ProviderTypes.SourceControl);

            // When no providers exist, a warning links to the source control section of provider
            // administration. The code does not return here, so the pick list and close button are
            // still added below the warning, with an empty collection.
            if (!providers.Any())
            {
                MainContent.Add(
                    new InfoBox()
                    {
                        BoxType = InfoBoxType.Warning,
                        Controls =
                        {
                            new LiteralControl("There are no Source Control Providers set up in BuildMaster.<br/>Visit the "),
                            new SecuredLink
                            {
                                Text = "Source Control section",
                                NavigateUrl = ProviderOverviewPage.BuildUrl(ProviderTypes.SourceControl),
                                Tasks = new[] { BuildMasterSecuredTask.AdminPackages },
                                HideIfUnauthorized = false
                            },
                            new LiteralControl(" in BuildMaster Administration to create a provider.")
                        }
                    }
                );
            }

            // Each item shows the provider's name and description.
            MainContent.Add(
                new ItemPickList<Providers>()
                {
                    ItemCollectionSource = providers,
                    GetItemTitle = r => r.Provider_Name,
                    GetItemDescription = r => r.Provider_Description,
                    GetItemNavigateUrl = r => ScmTriggeredBuildPage.BuildUrl(this.ApplicationId, r.Provider_Id),
                    NavigateParent = false
                },
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }
    }
}
