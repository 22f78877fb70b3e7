/*
 * Lists legacy scripts in an admin table that the Add Script modal also refreshes.
 * CreateChildControls loads the scripts the data call returns and adds one row per script. It then
 * adds an empty-list row when needed and an action row, and places the table under a breadcrumb
 * and the global assets tabs. PartialRender writes only that same table, so a partial refresh
 * redraws the list without the rest of the page.
 */
using System.Collections.Generic;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Documentation;

using StyledTable = Privobex.Web.Controls.StyledTable;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Scripts
{
    [Tag("script-repository")]
    [PageTitle("Legacy Script Repository")]
    [CanonicalUrl("/administration/legacy-scripts")]
    [SecuredTaskRequired(BuildMasterSecuredTask.AdminViewOtherScripts)]
    internal sealed class ScriptsOverviewPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Built in CreateChildControls and reused by PartialRender, so it must exist before a
        /// partial render runs.
        /// </summary>
        private StyledTable tblScripts;

        public static string BuildUrl()
        {
            return HttpArgumentProvider.BuildUrl<ScriptsOverviewPage>();
        }

        protected override void CreateChildControls()
        {
            IList<Scripts_Extended> scripts = DB.Scripts_GetScripts(null, YN.No);

            this.tblScripts = new StyledTable(
                new StyledTableHeaderRow("Script", "Description", "Last Updated")
            );

            // Each name is a SecuredLink gated on the manage-scripts task, while viewing the page
            // needs only the view task; an empty or null description is shown as an italic "none".
            foreach (var script in scripts)
                this.tblScripts.Rows.Add(
                    new StyledTableRow(
                        new SecuredLink
                        {
                            Text = script.Script_Name,
                            Tasks = new BuildMasterSecuredTask[] { BuildMasterSecuredTask.AdminManageScripts },
                            NavigateUrl = ScriptDetailsPage.BuildUrl(script.Script_Id)
                        },
                        !string.IsNullOrEmpty(script.Description_Text) ? (object)script.Description_Text : new I("none"),
                        WUtil.FormatFriendlyUserActionTime(script.ModifiedBy_User_Name, script.ModifiedOn_Date)
                    )
                );

            // A count of one is taken as the header row alone, meaning the loop added no script
            // rows.
            if (this.tblScripts.Rows.Count == 1)
                this.tblScripts.Rows.Add(new StyledTableRow(new StyledTableCell("There are no scripts to display.") { ColumnSpan = 4 }));
            // The Add Script row is always added but hidden for users without the manage task; its
            // modal refreshes this table when it closes.
            this.tblScripts.Rows.Add(
                new StyledTableRow(
                    new StyledTableCell(
                        new ActionButtonContainer(
                            new OpenModalButtonLink { InnerText = "Add Script", UpdateOnClose = this.tblScripts, Href = SelectScriptTypePage.BuildUrl() }
                        )
                    ) { ColumnSpan = 4 }
                ) { Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.AdminManageScripts) }
            );

            this.MainContent.Add(
                new BreadcrumbBanner { { "Admin", AdministrationOverviewPage.BuildUrl() }, this.Title },
                new ContentContainer(
                    new GlobalAssetsTabs(GlobalAssetsTabs.SelectedTab.Legacy),
                    this.tblScripts
                )
            );
        }

        protected override void PartialRender(Privobex.Web.SlimHtmlTextWriter writer, string data)
        {
            this.tblScripts.WriteHtml(writer);
        }
    }
}
