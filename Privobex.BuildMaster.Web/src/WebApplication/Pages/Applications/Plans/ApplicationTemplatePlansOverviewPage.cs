/*
 * Renders an application's Modules tab. It looks up the application name for the title and lists
 * the application's module raft items, sorted by name, each with links to the editor, its version
 * list, the last change and delete. A message row appears when there are none. A tab strip and a
 * Create Module button follow, and the button shows only to users who may perform Plan_Edit on
 * this application.
 */
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.Pages.Plans;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
using Privobex.BuildMaster.Rafts;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans
{
    /// <summary>
    /// The page is served under the application's /modules path, and the Modules tab on
    /// ApplicationPlansOverviewPage links here through BuildUrl.
    /// </summary>
    [BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/modules")]
    [PageTitle("Modules")]
    internal sealed class ApplicationTemplatePlansOverviewPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Builds the application-scoped URL for the Modules tab.
        /// </summary>
        public static string BuildUrl(int applicationId) => BuildBaseUrl<ApplicationTemplatePlansOverviewPage>(applicationId);

        /// <summary>
        /// Each row's delete button has no visibility check of its own; only the Create Module
        /// button below is gated by permission.
        /// </summary>
        protected override void CreateChildControls()
        {
            // First() throws when the application has no extended row, so a bad ApplicationId
            // fails here rather than rendering an empty page.
            string name = DB.Applications_GetApplication(this.ApplicationId).Application_Name;
            // Title must be set before MainContent.Add below, because the navigation banner reads
            // it from there.
            this.Title = name + " Modules";

            // Only the application's own modules are listed, sorted by name.
            var plans = RaftItems.GetItems(this.ApplicationId, RaftItemType.Module).OrderBy(p => p.Name);
            // The query is deferred, so the rows and the Any() check each enumerate it again.
            var table = new StyledTable(
                new StyledTableHeaderRow("Module Name", "Version", "Last Modified", ""),
                from p in plans
                select new StyledTableRow(
                    new PopupHyperlink(PlanEditorPage.BuildUrl(p.RaftItemId), p.Name),
                    new A(Pages.Rafts.ListRaftItemVersionsPage.BuildUrl(p.RaftItemId), p.ItemVersion),
                    WUtil.FormatFriendlyUserActionTime(p.ModifiedByUser, p.LastWriteTime.UtcDateTime),
                    new ActionButtonContainer(
                        new SmallDeleteButton()
                        {
                            Href = DeletePlanPage.BuildUrl(p.RaftItemId)
                        }
                    )
                ),
                new StyledTableRow("There are no modules configured yet.") { Visible = !plans.Any() }
            );

            // The Plans tab here points to the scripts list page for this application rather than
            // to ApplicationPlansOverviewPage. Create Module is checked once for the whole
            // application, with a null environment, so a user either sees it or doesn't for every
            // module.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, Title),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Plans", Pages.Scripts.ListScriptsPage.BuildUrl(this.ApplicationId), false),
                        new Tab("Modules", BuildUrl(this.ApplicationId), true)
                    ),
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(Pages.Scripts.CreateScriptPage.BuildUrl(RaftItemType.Module, this.ApplicationId), "Create Module")
                    ) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plan_Edit, null, this.ApplicationId, null, null) }

                )
            );
        }
    }
}
