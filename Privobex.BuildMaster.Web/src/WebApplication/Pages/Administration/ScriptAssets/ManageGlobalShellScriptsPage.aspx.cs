/*
 * Lists global script assets whose names end in ".sh" in a table with links to edit and delete,
 * under the global asset tabs with the Shell tab selected. Viewing needs ViewShellScript; the
 * delete and create buttons are hidden unless the user can also perform EditShellScript. Each
 * row's delete modal refreshes the table when it closes.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.PageFree;
using Privobex.Web.HttpArgs;

using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.ScriptAssets
{
    [CanonicalUrl("/administration/scripts/shell")]
    [PageTitle("Global Shell Scripts")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewShellScript)]
    internal sealed class ManageGlobalShellScriptsPage : BuildMasterSimplePage
    {
        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ManageGlobalShellScriptsPage>();
        }

        protected override void CreateChildControls()
        {
            // The suffix check ignores case, so both "deploy.sh" and "Deploy.SH" are listed.
            var globalShells = DB.ScriptAssets_GetScripts()
                .Where(s => s.ScriptAsset_Name.EndsWith(".sh", StringComparison.OrdinalIgnoreCase))
                .OrderBy(s => s.ScriptAsset_Name)
                .ToList();

            var tabControl = new StyledTable(new StyledTableHeaderRow("Script", "Size", "Modified", new StyledTableHeaderCell()))
            {
                IsIdRequired = true,
            };

            // Checked once and reused to hide every row's delete button and the create button.
            var canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.EditShellScript);

            foreach (var script in globalShells)
            {
                // Dropping the last three characters is always valid here because the filter
                // guarantees a ".sh" suffix; "deploy.sh" displays as "deploy".
                tabControl.Rows.Add(new StyledTableRow(
                    new PopupHyperlink(EditShellScriptPage.BuildUrl(script.ScriptAsset_Id), script.ScriptAsset_Name.Substring(0, script.ScriptAsset_Name.Length - 3)),
                    Util.Files.GetShortFileSize(script.Script_Text.Length),
                    WUtil.FormatFriendlyUserActionTime(script.ModifiedBy_User_Name, script.ModifiedOn_Date),
                    new ActionButtonContainer(
                        new SmallDeleteButton()
                        {
                            Href = DeleteScriptPage.BuildUrl(script.ScriptAsset_Id),
                            Visible = canEdit,
                            UpdateOnClose = tabControl
                        }
                    )
                ));
            }

            // Without a script the table would show only its header, so a single row spanning all
            // four header columns explains that it is empty.
            if (globalShells.Count == 0)
            {
                tabControl.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no global shell scripts.") { ColumnSpan = 4 }
                    )
                );
            }

            base.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "Admin", AdministrationOverviewPage.BuildUrl() },
                    base.Title
                },
                new ContentContainer(
                    new GlobalAssetsTabs(GlobalAssetsTabs.SelectedTab.Shell),
                    tabControl,
                    new ActionButtonContainer(
                        new Privobex.Web.Controls.ButtonLinks.OpenModalButtonLink(CreateShellScriptPage.BuildUrl(), "Create Shell Script")
                        {
                            Visible = canEdit
                        }
                    )
                )
            );
        }
    }
}
