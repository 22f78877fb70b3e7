/*
 * Serves as the base for pages that show one raft item, identified by a RaftItemId read from the
 * query string. Its shortcut properties expose the parts of that id. CreateRaftAsync opens the
 * repository at the right scope, and CreateBannerControl builds the navigation banner in one of
 * three forms: administrative, application-scoped or global.
 */
using System.Threading.Tasks;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration;
using Privobex.BuildMaster.Web.WebApplication.Pages.ReleaseTemplates;
using Privobex.BuildMaster.Web.WebApplication.Pages.Scripts;
using Privobex.BuildMaster.Web.WebApplication.Pages.TextTemplates;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Rafts
{
    internal abstract class RaftItemPage : BuildMasterSimplePage
    {
        [RaftItemIdQueryStringArgument]
        public RaftItemId RaftItemId { get; set; }

        protected RaftId RaftId => RaftItemId.RaftId;
        protected string ItemName => RaftItemId.ItemName;
        protected RaftItemType ItemType => RaftItemId.ItemType;
        protected ApplicationId ApplicationId => RaftItemId.ApplicationId;

        /// <summary>
        /// The caller owns the returned repository and must dispose it. A global application id
        /// returns the raw raft itself; otherwise the raw raft is used only to obtain the
        /// project-scoped view for the application name, and is then disposed.
        /// </summary>
        protected async Task<RaftRepository2> CreateRaftAsync()
        {
            var rawRaft = await Factory.CreateRaftAsync(this.RaftId);
            if (this.ApplicationId.IsGlobal)
                return rawRaft;

            var raft = await rawRaft.GetProjectScopedRaftRepositoryAsync(this.ApplicationId.Name);
            rawRaft.Dispose();
            return raft;
        }
        protected ISimpleControl CreateBannerControl(string title, bool adminView, params BannerSection[] bannerSections)
        {
            // A caller can explicitly pass null for a params array, so null is replaced with an
            // empty array before the sections are handed to a banner.
            bannerSections = bannerSections ?? new BannerSection[0];

            // The admin view shows the full administration trail down to this raft's item list and
            // ends with the title.
            if (adminView)
            {
                return new BreadcrumbBanner(bannerSections)
                {
                    { "Administration", AdministrationOverviewPage.BuildUrl() },
                    { "Rafts", ListRaftsPage.BuildUrl() },
                    { "Items", ListRaftItemsPage.BuildUrl(this.RaftId, this.ApplicationId) },
                    title
                };
            }
            else if (this.ApplicationId.IsNotGlobal)
            {
                // The title goes to the banner's constructor here. A link to the application's
                // list page for the item's kind is then added, and other item types get no extra
                // link.
                var b = new ApplicationNavigationBanner(this.ApplicationId.Id, this.ApplicationId.Name, title, bannerSections);
                switch (this.ItemType)
                {
                    case RaftItemType.StandaloneJob:
                    case RaftItemType.StandaloneExecutable:
                    case RaftItemType.PowerShellScript:
                        b.Add("Scripts", ListScriptsPage.BuildUrl(this.ApplicationId.Id));
                        break;
                    case RaftItemType.TextTemplate:
                        b.Add("Text Templates", TextTemplatesOverviewPage.BuildUrl(this.ApplicationId.Id));
                        break;
                    case RaftItemType.Pipeline:
                        b.Add("Pipelines", Pipelines.ListPipelinesPage.BuildUrl(this.ApplicationId.Id));
                        break;
                    case RaftItemType.ReleaseTemplate:
                        b.Add("Release Templates", ReleaseTemplatesOverviewPage.BuildUrl(this.ApplicationId.Id));
                        break;
                }
                return b;
            }
            else
            {
                // Global items get only a Scripts or Pipelines link; text templates, release
                // templates and other types go straight to the title, which is added last so that
                // it follows any link.
                var b = new BreadcrumbBanner(bannerSections);
                switch (this.ItemType)
                {
                    case RaftItemType.StandaloneJob:
                    case RaftItemType.StandaloneExecutable:
                    case RaftItemType.PowerShellScript:
                        b.Add("Scripts", ListScriptsPage.BuildUrl());
                        break;
                    case RaftItemType.Pipeline:
                        b.Add("Pipelines", Pipelines.ListPipelinesPage.BuildUrl());
                        break;
                }
                b.Add(title);
                return b;
            }
        }
    }
}
