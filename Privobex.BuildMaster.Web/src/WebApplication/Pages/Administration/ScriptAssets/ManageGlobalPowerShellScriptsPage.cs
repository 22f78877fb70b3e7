/*
 * Renders the admin page of global PowerShell script assets as a table. CreateChildControls loads
 * the script assets, keeps the .ps1 ones and sorts them by name. It adds one row per script with
 * an edit link, a size, the last change and a delete button, or a single placeholder row when none
 * match. The AdminManageScripts check is made once and decides whether the delete buttons and the
 * create button are visible. The table is then placed under a breadcrumb and the asset tabs.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets;
using Privobex.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ScriptAssets
{
    /// <summary>
    /// Lists only assets whose names end in .ps1, ignoring case. Other script assets are filtered
    /// out here.
    /// </summary>
    [CanonicalUrl("/administration/scripts/powershell")]
    [PageTitle("Global PowerShell Scripts")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminViewOtherScripts)]
    internal sealed class ManageGlobalPowerShellScriptsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Takes no arguments, so the URL comes from the page type alone.
        /// </summary>
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ManageGlobalPowerShellScriptsPage>();
        }

        protected override void CreateChildControls()
        {
            // Sorted by full name. Since all names share the .ps1 suffix, this is the same order
            // as the displayed names.
            var filesWithMetadata = DB.ScriptAssets_GetScripts(null).Where(s => s.ScriptAsset_Name.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase)).OrderBy(s => s.ScriptAsset_Name).ToList();

            // The fourth header cell is empty and heads the delete column. The table gets an id so
            // each delete button's UpdateOnClose can target it.
            var tblFiles = new StyledTable(new StyledTableHeaderRow("Script", "Size", "Modified", new StyledTableHeaderCell())) { IsIdRequired = true };
            // This flag only hides controls. Users without AdminManageScripts still see every row,
            // just without a delete or create button.
            var canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.AdminManageScripts);
            foreach (var sa in filesWithMetadata)
            {
                // The link text drops the last four characters, which are the .ps1 suffix the
                // filter guaranteed. So "Deploy.ps1" (10 characters) becomes Substring(0, 6),
                // which is "Deploy". The size shown is the character count of Script_Text.
                tblFiles.Rows.Add(
                    new StyledTableRow(
                        new PopupHyperlink(EditPowerShellScriptPage.BuildUrl(sa.ScriptAsset_Id), sa.ScriptAsset_Name.Substring(0, sa.ScriptAsset_Name.Length - 4)),
                        Util.Files.GetShortFileSize(sa.Script_Text.Length),
                        WUtil.FormatFriendlyUserActionTime(sa.ModifiedBy_User_Name, sa.ModifiedOn_Date, DateTimeFormat.AppendSuffix),
                        new ActionButtonContainer(
                            new SmallDeleteButton
                            {
                                UpdateOnClose = tblFiles,
                                Href = DeleteScriptPage.BuildUrl(sa.ScriptAsset_Id),
                                Visible = canEdit
                            }
                        )
                    )
                );
            }

            // The placeholder spans all 4 columns, including the unlabeled action column.
            if (filesWithMetadata.Count == 0)
                tblFiles.Rows.Add(new StyledTableRow(new StyledTableCell("There are no global PowerShell scripts.") { ColumnSpan = 4 }));

            // The breadcrumb leads back to the admin overview and ends with this page's title. The
            // create button is hidden by the same canEdit flag as the delete buttons.
            this.MainContent.Add(
                new BreadcrumbBanner { { "Admin", AdministrationOverviewPage.BuildUrl() }, this.Title },
                new ContentContainer(
                    new GlobalAssetsTabs(GlobalAssetsTabs.SelectedTab.PowerShell),
                    tblFiles,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreatePowerShellScriptPage.BuildUrl(), "Create PowerShell Script")
                    ) { Visible = canEdit }
                )
            );
        }
    }
}
