/*
 * Renders the global modules list after a view-rights check. Global raft items of the module type
 * are loaded and ordered by name. An information box shows when there are none; otherwise a table
 * lists each module with an editor link, a version history link, its last change and a delete
 * button. Users with manage rights also get a button that opens the create dialog.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Plans;
using Privobex.BuildMaster.WebApplication.Pages.Plans.Editor;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Rafts;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Plans
{
    [CanonicalUrl("/modules")]
    [PageTitle("Global Modules")]
    internal sealed class TemplatePlansOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Takes no arguments, so every link to this page is the same; unlike the plans overview,
        /// there is no name to highlight.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<TemplatePlansOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            // Without view rights the page shows only a warning and stops; no plan data is loaded.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_ViewContents))
            {
                // The banner is still added, so the page keeps its heading when only the warning
                // is shown.
                this.MainContent.Add(
                    new Banner("Global Modules"),
                    new ContentContainer(
                        InfoBox.Warning(
                            new P($"Your account ({((IUserDirectoryPrincipal)WebUserContext.UserInfo).Name}) does not have the necessary privileges (Plans_ViewContents) to view modules.")
                        )
                    )
                );

                return;
            }

            // Managing rights control the delete buttons and the create button; viewing rights
            // alone give a read-only list.
            bool canManage = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Plans_ManageDefinition);
            // The query is deferred, so each Any() call and the table binding may run it again.
            var modules = RaftItems.GetItems(ApplicationId.Global, RaftItemType.Module).OrderBy(p => p.Name);
            // The info box and the table use opposite tests of modules.Any(), so the empty-state
            // message and the list take each other's place.
            var infoBox = new InfoBox(InfoBoxType.Information, "No Global Modules have been configured. Modules are reusable plans that can be called " +
                "from a deployment plan or other modules, as if it were an operation. " +
                "Find out more about Modules in our ",
                new A("https://docs.example/docs/buildmaster/deployments/plans?utm_source=buildmaster&utm_medium=product&utm_campaign=buildmaster6#Modules", "documentation") { Target = "_blank" },
                ".")
                { Visible = !modules.Any() };

            // The name opens the editor popup and the version opens the raft item version list,
            // both keyed by RaftItemId; rows get no highlight class.
            var list = new StyledTable(
                new StyledTableHeaderRow("Module Name", "Version", "Last Modified", ""),
                from p in modules
                select new StyledTableRow(
                    new PopupHyperlink(PlanEditorPage.BuildUrl(p.RaftItemId), p.Name),
                    new A(Rafts.ListRaftItemVersionsPage.BuildUrl(p.RaftItemId), p.ItemVersion),
                    WUtil.FormatFriendlyUserActionTime(p.ModifiedByUser, p.LastWriteTime.UtcDateTime),
                    new ActionButtonContainer(new SmallDeleteButton { Href = DeletePlanPage.BuildUrl(p.RaftItemId) })
                    {
                        // Hides the delete action for users without manage rights; the delete page
                        // has its own security attribute.
                        Visible = canManage
                    }
                )
            )
            { Visible = modules.Any() };

            // The Modules tab is marked as selected, and the create button opens the script
            // creation dialog with the module item type rather than CreatePlanPage.
            this.MainContent.Add(
                new Banner("Global Modules"),
                new ContentContainer(
                    new GlobalAssetsTabs(GlobalAssetsTabs.SelectedTab.Modules),
                    infoBox,
                    list,
                    new ActionButtonContainer(new OpenModalButtonLink(Scripts.CreateScriptPage.BuildUrl(RaftItemType.Module), "Create Module"))
                    {
                        // The same manage check hides both this button and each row's delete
                        // button, so view-only users get no editing actions.
                        Visible = canManage
                    }
                )
            );
        }
    }
}
