/*
 * Renders an application's list of SQL change scripts, narrowed by the optional query-string
 * values Count, ReleaseNumber, Status and Deployable. CreateChildControls first checks
 * SqlScripts_View; without it, only a banner and a notice are shown and nothing else is queried.
 * Otherwise it builds the table through GetChangeScriptsTable and builds drop-downs for the four
 * filters. It ties them to the table container with a SimpleFilter and shows them in the banner.
 * The user's task permissions decide which links and buttons are visible. Client script attaches
 * stupidtable column sorting and re-attaches it after each successful ajax request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Data;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB.Outputs;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Handlers;
using Privobex.Security;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.Web.Controls.ButtonLinks;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.ChangeScripts
{
    [ApplicationCanonicalUrl("/change-scripts")]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.ConfigurationAndDatabases)]
    internal sealed class ChangeScriptsOverviewPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Returns this page's URL for the given application through the shared base-class helper.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return ApplicationSimplePageBase.BuildBaseUrl<ChangeScriptsOverviewPage>(applicationId);
        }

        /// <summary>
        /// Count holds either "all" or a number as text; CreateChildControls turns it into the row
        /// limit.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; } = "active";
        [QueryStringArgument(IsOptional = true)]
        public string Deployable { get; set; }

        protected override void CreateChildControls()
        {
            // Returning early here skips every database call below.
            if (!WebUserContext.CanPerformTask(BuildMasterSecuredTask.SqlScripts_View, null, this.ApplicationId, null, null))
            {
                this.MainContent.Add(
                    new ApplicationNavigationBanner(this.ApplicationId, this.Title),
                    new ContentContainer(
                        InfoBox.Info(new P("You do not have the SqlScripts_View privilege for this application."))
                    )
                );
                return;
            }

            // get application name
            var app = DB.Applications_GetApplication(this.ApplicationId);
            string applicationName = app.Application_Name;

            this.Title = applicationName + " SQL Scripts";

            // The row limit is derived here: "all" becomes null, meaning no limit; otherwise the
            // parsed number is used, or 25 whenever parsing gives null. For example, Count=100
            // gives 100 and Count=all gives no limit.
            var ctlScriptContainer = GetChangeScriptsTable(this.ApplicationId, this.ReleaseNumber, this.Status, this.Count == "all" ? default(int?) : (Privobex.AH.ParseInt(this.Count) ?? 25), this.Deployable);

            // Each option's text doubles as its value, which matches the parse of Count above.
            var ddlCount = new Select(
                from n in new[] { 25, 50, 100, 250, 500, 1000 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            // This list is also used below to choose between the "create a release" notice and the
            // script table.
            var releases = DB.Releases_GetReleasesSlim(this.ApplicationId);
            // "any" carries an empty value, which GetChangeScriptsTable treats as no release
            // filter.
            var ddlReleases = new Select(
                new Option("any", ""),
                from r in releases
                select new Option(r.Release_Name, r.Release_Number)
            );

            var ddlStatus = new Select(
                new Option("active", "active"),
                new Option("inactive", "inactive"),
                new Option("any", "any")
            );

            // The option value is the deployable name, because the table filter compares
            // Deployable_Name rather than an id.
            var ddlDeployables = new Select(new Option("any", ""), from d in DB.Applications_GetDeployables(app.Application_Id).OrderBy(d => d.Deployable_Name) select new Option(d.Deployable_Name, d.Deployable_Name));

            // The keys added here are the same as the query-string property names above.
            var ctlFilter = new SimpleFilter(ctlScriptContainer);
            ctlFilter.Add("Count", ddlCount);
            ctlFilter.Add("ReleaseNumber", ddlReleases);
            ctlFilter.Add("Status", ddlStatus);
            ctlFilter.Add("Deployable", ddlDeployables);

            // Loads the stupidtable script that the ready handler below calls.
            IncludeClientResource(WebResources.stupidtable);
            this.HeadContent.Add(ctlFilter);

            // Exactly one of the two content blocks is visible. The notice shows when the
            // application has no releases, and the table with its buttons shows when there is at
            // least one.
            this.MainContent.Add(
                new ApplicationNavigationBanner(this.ApplicationId, this.Title,
                    new BannerSection("Count:", ddlCount),
                    new BannerSection("Release:", ddlReleases),
                    new BannerSection("Status:", ddlStatus),
                    new BannerSection("Deployable:", ddlDeployables)
                ),

                new ContentContainer(
                    new InfoBox(
                        new P("There must be at least one release for this application in order to create an change script."),
                        new ActionButtonContainer(
                            new OpenModalButtonLink(CreateOrEditReleasePage.BuildUrl(this.ApplicationId), "Create Release")
                        )
                        {
                            // The notice's "Create Release" button is shown only to users who may
                            // manage releases.
                            Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Releases_Manage, null, this.ApplicationId, null, null)
                        }
                    )
                    { Visible = releases.Count == 0 },

                    new SimpleVirtualCompositeControl(
                        ctlScriptContainer,
                        new ActionButtonContainer(
                            new LeftAlignedButtonContainer(
                                WithButtonClasses(new OpenModalButtonLink(DownloadChangeScriptPackagePage.BuildUrl(this.ApplicationId), "Download Deployment Tool")),
                                WithButtonClasses(new ButtonLink(DownloadChangeScriptsHandler.BuildUrl(this.ApplicationId), "Download All Scripts"))
                            )
                            {
                                // Both download buttons require SqlScripts_ViewContents. The
                                // create button next to them requires SqlScripts_Modify.
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.SqlScripts_ViewContents, null, this.ApplicationId, null, null)
                            },
                            new OpenModalButtonLink(CreateOrUpdateChangeScriptPage.BuildUrl(this.ApplicationId), "Create SQL Script")
                            {
                                Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.SqlScripts_Modify, null, this.ApplicationId, null, null)
                            }
                        ),
                        new RenderJQueryDocReadyDelegator((w) =>
                        {
                            // The off('click.stupidtable') call drops any earlier sort handler
                            // before binding again, so repeated ajax successes do not stack
                            // duplicate handlers on the table.
                            w.Write(@"
function bindTable() {
    $('#" + ctlScriptContainer.ClientID + @" table').off('click.stupidtable').stupidtable();
}

// when PartialRender replaces the table, the stupidtable binding is lost; 
// rebind whenever there is a successful ajax request
$(document).ajaxSuccess(function(){
    bindTable();
});

bindTable();
");

                        })
                    )
                    { Visible = releases.Count > 0 }
                )
            );
        }

        /// <summary>
        /// Adds the three button style classes and returns the same element, so it can be wrapped
        /// inline inside constructor arguments.
        /// </summary>
        private static T WithButtonClasses<T>(T element) where T : Element
        {
            element.Classes.Add("button");
            element.Classes.Add("solid");
            element.Classes.Add("grey");
            return element;
        }

        /// <summary>
        /// This checks SqlScripts_View, the same task the page checks first.
        /// </summary>
        private static TitledContainer GetChangeScriptsTable(int appId, string releaseNumber, string state, int? count, string deployable)
        {
            // make sure they can at least view change scripts for this app
            WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.SqlScripts_View, null, appId, null, null);

            // Loads the application's scripts once; all filtering below happens in memory. The
            // unfiltered total, scripts.Count, is used later for the "x of y" heading.
            IList<DatabaseChangeScripts_Extended> scripts = DB.DatabaseChangeScripts_GetChangeScripts(appId, null, YNIndicator.Yes, null);

            // Empty release or deployable values match every script. Results are ordered newest
            // release first, then by script name.
            IEnumerable<DatabaseChangeScripts_Extended> filtered = from s in scripts
                       where string.IsNullOrEmpty(releaseNumber) || releaseNumber == s.Release_Number
                       where string.IsNullOrEmpty(deployable) || deployable == s.Deployable_Name
                       where (state == "active" && s.Active_Indicator == YNIndicator.Yes)
                          || (state == "inactive" && s.Active_Indicator == YNIndicator.No)
                          || state == "any"
                       orderby s.Numeric_Release_Number descending, s.Script_Name
                       select s;

            // Take runs after the ordering, so a limit of 25 keeps the 25 scripts from the newest
            // releases. The query stays deferred and is evaluated again by both Any and the
            // foreach below.
            if (count.HasValue)
            {
                filtered = filtered.Take(count.Value);
            }

            // The Deployable column and its cells appear when the legacy deployables setting is on
            // or when any listed script has a deployable.
            bool showDeployable = Privobex.BuildMaster.BuildMasterConfig.Legacy.Deployables || filtered.Any(s => s.Deployable_Id != null);

            // The data-sort attributes tell stupidtable how to compare each column. Release
            // compares as int and Last Modified as string, both using the cells' data-sort-value.
            var tbl = new StyledTable(
                new StyledTableHeaderRow(
                    new StyledTableHeaderCell("Script") { Attributes = { { "data-sort", "string" } } },
                    new StyledTableHeaderCell("Deployable") { Attributes = { { "data-sort", "string" } }, Visible = showDeployable },
                    new StyledTableHeaderCell("Release") { Attributes = { { "data-sort", "int" } } },
                    new StyledTableHeaderCell("Last Modified") { Attributes = { { "data-sort", "string" } } },
                    ""
                )
            )
            { ID = "tblChangeScripts" };

            // Permissions are checked once here rather than for every row.
            var canViewContents = WebUserContext.CanPerformTask(BuildMasterSecuredTask.SqlScripts_ViewContents, null, appId, null, null);
            var canModify = WebUserContext.CanPerformTask(BuildMasterSecuredTask.SqlScripts_Modify, null, appId, null, null);
            var canDeploy = WebUserContext.CanPerformTask(BuildMasterSecuredTask.SqlScripts_Deploy, null, appId, null, null);

            int rowCount = 0;

            foreach (var scr in filtered)
            {
                // Counted during the loop so the empty-table row and the heading's count need no
                // extra pass over the query.
                rowCount++;

                // A user without SqlScripts_ViewContents sees the script name as plain text
                // instead of a link.
                tbl.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new A(ChangeScriptPage.BuildUrl(appId, scr.Script_Id), scr.Script_Name) { Visible = canViewContents },
                            new Span(scr.Script_Name) { Visible = !canViewContents }
                        ),
                        new StyledTableCell(scr.Deployable_Name) { Visible = showDeployable },
                        new StyledTableCell(
                            new A(
                                ReleaseOverviewPage.BuildUrl(appId, scr.Release_Id),
                                scr.Release_Name
                            )
                        )
                        {
                            // Release cells sort by Numeric_Release_Number rather than by the
                            // release name text.
                            Attributes = { { "data-sort-value", scr.Numeric_Release_Number.ToString() } }
                        },
                        new StyledTableCell(WUtil.FormatFriendlyUserActionTime(scr.ModifiedBy_User_Name, scr.ModifiedOn_Date))
                        {
                            Attributes = { { "data-sort-value", scr.ModifiedOn_Date.ToString("s") } }
                        },
                        new ActionButtonContainer
                        (
                            new ModalHyperLink(CreateOrUpdateChangeScriptPage.BuildUrl(appId, scr.Script_Id), "edit") { UpdateOnClose = tbl, Visible = canModify },
                            new Span(" | ") { Visible = canModify && canDeploy },
                            new ModalHyperLink(ExecuteChangeScriptPage.BuildUrl(scr.Script_Id), "deploy") { UpdateOnClose = tbl, Visible = canDeploy }
                        )
                    )
                );
            }

            // A placeholder row is added when filtering leaves nothing to list.
            if (rowCount == 0)
            {
                tbl.Rows.Add(new StyledTableRow("There are no change scripts to display."));
            }

            // Compares shown rows with the unfiltered total. For example, 40 scripts with a limit
            // of 25 give "(25 of 40)", while all 40 shown give no text. A status or release filter
            // alone also produces the label.
            string countText = (rowCount != scripts.Count) ? $"({rowCount} of {scripts.Count})" : "";

            // The heading's create link needs SqlScripts_Modify and refreshes the table when its
            // dialog closes.
            return new TitledContainer(
                new TitledContainerHeading("Change Scripts Overview " + countText,
                    new ActionButtonContainer(
                        new ModalHyperLink(CreateOrUpdateChangeScriptPage.BuildUrl(appId), "create") { UpdateOnClose = tbl }
                    )
                    { Visible = canModify }
                ),
                tbl
            )
            { ID = "ctlChangeScripts" };
        }
    }
}
