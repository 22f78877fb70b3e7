/*
 * Lists one application's shell scripts, mirroring the PowerShell list but filtering on the .sh
 * suffix. Without permission to view script contents, the user sees only the banner, the asset
 * tabs with Shell selected, and a notice. Otherwise the script assets are loaded, narrowed to
 * application-owned .sh files, sorted by name and rendered as rows with an edit link, size,
 * modification info and a delete button. One edit-permission result controls both the per-row
 * delete buttons and the create button.
 */
using System;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.ScriptAssets;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ScriptAssets
{
    [ApplicationCanonicalUrl("/scripts/shell")]
    internal sealed class ManageShellScriptsPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return ApplicationSimplePageBase.BuildBaseUrl<ManageShellScriptsPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // The early return keeps users without view rights from reaching the database queries
            // below. Title here is still whatever it held before, since the application name is
            // only read afterwards.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptAssets_ViewContents, applicationId: this.ApplicationId))
            {
                this.MainContent.Add(
                    new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                    new ContentContainer(
                        new ApplicationAssetsTabs(ApplicationAssetsTabs.SelectedTab.Shell, this.ApplicationId),
                        InfoBox.Info(
                            new P("You do not have the ScriptAssets_ViewContents privilege for this application.")
                        )
                    )
                );

                return;
            }

            var app = DB.Applications_GetApplication(this.ApplicationId);
            this.Title = app.Application_Name + " Shell Scripts";

            // OrdinalIgnoreCase lets "build.SH" through as well as "build.sh"; rows without an
            // application id are dropped before sorting.
            var scripts = DB.ScriptAssets_GetScripts(this.ApplicationId)
                .Where(
                    s => s.Application_Id != null && s.ScriptAsset_Name.EndsWith(".sh", StringComparison.OrdinalIgnoreCase)
                )
                .OrderBy(s => s.ScriptAsset_Name)
                .ToList();

            // The unnamed fourth header cell sits over the delete-button column. IsIdRequired is
            // set on the same table that each delete button names in UpdateOnClose.
            var table = new StyledTable(new StyledTableHeaderRow("Script", "Size", "Modified", new StyledTableHeaderCell()))
            {
                IsIdRequired = true
            };

            // Checked once against this application and reused for every row and for the create
            // button.
            bool canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Scripts_EditScripts, applicationId: this.ApplicationId);

            foreach (var script in scripts)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new PopupHyperlink(EditShellScriptPage.BuildUrl(script.ScriptAsset_Id), script.ScriptAsset_Name.Substring(0, script.ScriptAsset_Name.Length - 3)),
                        Util.Files.GetShortFileSize(script.Script_Text.Length),
                        WUtil.FormatFriendlyUserActionTime(script.ModifiedBy_User_Name, script.ModifiedOn_Date, DateTimeFormat.Short),
                        new ActionButtonContainer(
                            new SmallDeleteButton
                            {
                                Href = DeleteScriptPage.BuildUrl(script.ScriptAsset_Id),
                                Visible = canEdit,
                                UpdateOnClose = table
                            }
                        )
                    )
                );
            }

            // ColumnSpan of 4 matches the four header cells.
            if (scripts.Count == 0)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell($"There are no shell scripts for the {app.Application_Name} application.")
                        {
                            ColumnSpan = 4
                        }
                    )
                );
            }

            // The Shell tab is selected, and the create button shares the canEdit result with the
            // delete buttons.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationAssetsTabs(ApplicationAssetsTabs.SelectedTab.Shell, this.ApplicationId),
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateShellScriptPage.BuildUrl(this.ApplicationId), "Create Shell Script")
                        {
                            Visible = canEdit
                        }
                    )
                )
            );
        }
    }
}
