/*
 * Pop-up step that lists the source control providers so the user can pick one for a new
 * SCM-triggered build schedule. It loads the providers once, adds a note linking to provider
 * administration when there are none, and then adds a pick list. Each item in that list opens the
 * SCM schedule page for the chosen provider.
 */
using System;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.Data;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("source-control")]
    public sealed class SelectSourceControlProviderType : LegacyPopUpPageBase 
    {
        protected override SecuredTask[] TasksPerformed { get { return new[] { SecuredTasks.BuildMaster_Builds_ConfigureSchedules }; } }

        /// <summary>
        /// Initializes a new instance of the SelectSourceControlProviderType class.
        /// </summary>
        public SelectSourceControlProviderType()
        {
            this.Title = "Select a Source Control Provider";
        }

        protected override void CreateChildControls()
        {
            // The same result feeds both the empty check and the pick list below.
            var scmProviders = DB.Providers_GetProviders(ProviderTypes.SourceControl, null, null);

            if (!scmProviders.Any())
            {
                this.MainContent.Add(
                    new InfoBox
                    {
                        BoxType = InfoBox.InfoBoxTypes.Note,
                        Controls = 
                        {
                            new LiteralControl("There are no Source Control Providers set up in BuildMaster.<br/>Visit the "),
                            new SecuredLink
                            {
                                Text = "Source Control section",
                                NavigateUrl = ProviderOverviewPage.BuildUrl(ProviderTypes.SourceControl),
                                Tasks = new[] { SecuredTasks.BuildMaster_Providers_SourceControl_View },
                                HideIfUnauthorized = false,
                                RedirectParentPage = true
                            },
                            new LiteralControl(" in BuildMaster Administration to create a provider.")
                        }
                    }
                );
            }

            // The pick list is added even when there are no providers, so it is always part of the
            // page.
            this.MainContent.Add(
                new ItemPickList<Providers>
                {
                    ItemCollectionSource = scmProviders,
                    GetItemTitle = r => r.Provider_Name,
                    GetItemDescription = r => r.Provider_Description,
                    GetItemNavigateUrl = r => ScmTriggeredBuildPage.BuildUrl(ApplicationId, r.Provider_Id, null, null),
                    NavigateParent = false
                }
            );
        }
    }
}
