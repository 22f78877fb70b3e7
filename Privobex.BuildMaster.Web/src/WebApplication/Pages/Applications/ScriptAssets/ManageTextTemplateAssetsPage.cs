/*
 * Lists the text templates stored as raft items for one application, with the same view-privilege
 * gate as the script pages. Unlike those pages, rows come from RaftItems rather than the script
 * asset table and are not sorted here. The table has three columns: name, size and the delete
 * action. The edit check that shows the delete and create buttons is made without an application
 * id. An empty result shows one message row across all three columns.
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
using Privobex.BuildMaster.Rafts;
using Privobex.Extensibility.RaftRepositories;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ScriptAssets
{
    [ApplicationCanonicalUrl("/scripts/text-templates")]
    internal sealed class ManageTextTemplateAssetsPage : ApplicationSimplePageBase
    {
        public static string BuildUrl(int applicationId)
        {
            return ApplicationSimplePageBase.BuildBaseUrl<ManageTextTemplateAssetsPage>(applicationId);
        }

        protected override void CreateChildControls()
        {
            // Users lacking ScriptAssets_ViewContents for this application get the tabs and a
            // notice only; the return stops before any template lookup.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.ScriptAssets_ViewContents, applicationId: this.ApplicationId))
            {
                this.MainContent.Add(
                    new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                    new ContentContainer(
                        new ApplicationAssetsTabs(ApplicationAssetsTabs.SelectedTab.TextTemplates, this.ApplicationId),
                        InfoBox.Info(
                            new P("You do not have the ScriptAssets_ViewContents privilege for this application.")
                        )
                    )
                );

                return;
            }

            var app = DB.Applications_GetApplication(this.ApplicationId);
            this.Title = app.Application_Name + " Text Templates";

            // No application id is passed here, unlike the view check above.
            bool canEdit = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Scripts_EditScripts);
            // Only templates owned by this application are listed.
            var templates = RaftItems.GetItems(this.ApplicationId, RaftItemType.TextTemplate);

            // The third header is an empty string, leaving the action column unlabeled. The table
            // is marked as needing an id; every delete button points back to it through
            // UpdateOnClose.
            var table = new StyledTable(new StyledTableHeaderRow("Template Name", "Size", ""))
            {
                IsIdRequired = true
            };

            foreach (var template in templates)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new PopupHyperlink(EditTextTemplatePage.BuildUrl(template.RaftItemId), template.Name),
                        Util.Files.GetShortFileSize(template.Item.ItemSize ?? 0),
                        new ActionButtonContainer(
                            new SmallDeleteButton
                            {
                                Href = DeleteTextTemplatePage.BuildUrl(template.RaftItemId),
                                Visible = canEdit,
                                UpdateOnClose = table
                            }
                        )
                    )
                );
            }

            // ColumnSpan is 3 here, matching this table's three headers.
            if (templates.Count == 0)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no custom text templates.")
                        {
                            ColumnSpan = 3
                        }
                    )
                );
            }

            // Same layout as the other asset pages, with the Text Templates tab selected.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                new ContentContainer(
                    new ApplicationAssetsTabs(ApplicationAssetsTabs.SelectedTab.TextTemplates, this.ApplicationId),
                    table,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateTextTemplateScriptPage.BuildUrl(this.ApplicationId), "Create Text Template")
                        {
                            Visible = canEdit
                        }
                    )
                )
            );
        }
    }
}
