/*
 * Renders the admin page of global text templates, which are raft items rather than script assets.
 * CreateChildControls reads the global application's TextTemplate items. It adds one row per item
 * with an edit link, a size and a delete button, each keyed by the item's raft id, or one
 * placeholder row when there are none. A create button sits under the table, alongside the shared
 * asset tabs.
 */
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ScriptAssets
{
    /// <summary>
    /// Viewing needs AdminViewOtherScripts. Deleting and creating are hidden unless the user also
    /// has AdminManageScripts.
    /// </summary>
    [CanonicalUrl("/administration/scripts/text-templates")]
    [PageTitle("Global Text Template Assets")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminViewOtherScripts)]
    internal sealed class ManageGlobalTextTemplateAssetsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Takes no arguments, so the URL is the same for every caller.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ManageGlobalTextTemplateAssetsPage>();
        }

        protected override void CreateChildControls()
        {
            // Read once and reused for every delete button and the create button, so they always
            // agree.
            var canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.AdminManageScripts);

            // Only items under ApplicationId.Global are read. No sort is applied, so rows appear
            // in the order GetItems returns them.
            var textTemplates = RaftItems.GetItems(ApplicationId.Global, RaftItemType.TextTemplate);
            // IsIdRequired gives the table a client id, which UpdateOnClose needs to refresh it
            // after a delete.
            var tblTextTemplates = new StyledTable(new StyledTableHeaderRow("Template Name", "Size", "")) { IsIdRequired = true };
            // Each item gives exactly one row. An empty list falls through to the placeholder row
            // below.
            foreach (var template in textTemplates)
            {
                // The name is shown as stored, with no suffix removed. A null ItemSize is shown as
                // size 0. The edit and delete URLs both use RaftItemId, not the name.
                tblTextTemplates.Rows.Add(
                    new StyledTableRow(
                        new PopupHyperlink(EditTextTemplatePage.BuildUrl(template.RaftItemId), template.Name),
                        Util.Files.GetShortFileSize(template.Item.ItemSize ?? 0),
                        new ActionButtonContainer(
                                new SmallDeleteButton
                                {
                                    Href = DeleteTextTemplatePage.BuildUrl(template.RaftItemId),
                                    Visible = canEdit,
                                    UpdateOnClose = tblTextTemplates
                                }
                        )
                    )
                );
            }

            // The empty-state cell spans all 3 header columns, the last of which has an empty
            // title.
            if (textTemplates.Count == 0)
                tblTextTemplates.Rows.Add(new StyledTableRow(new StyledTableCell("There are no custom text templates.") { ColumnSpan = 3 }));

            // The TextTemplates tab is selected. The breadcrumb leads back to the admin overview
            // and ends with this page's title.
            this.MainContent.Add(
                new BreadcrumbBanner { { "Admin", AdministrationOverviewPage.BuildUrl() }, this.Title },
                new ContentContainer(
                    new GlobalAssetsTabs(GlobalAssetsTabs.SelectedTab.TextTemplates),
                    tblTextTemplates,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateTextTemplateScriptPage.BuildUrl(), "Create Text Template")
                    ) { Visible = canEdit }
                )
            );
        }
    }
}
