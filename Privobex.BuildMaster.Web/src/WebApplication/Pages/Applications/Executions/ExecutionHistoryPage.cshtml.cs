/*
 * Renders a filterable table of an application's stage-target executions for the deployment
 * history view. The query-string properties set the banner dropdowns and also drive the database
 * lookup. Each returned execution becomes one table row with release, build, execution, promotion
 * and duration cells. GetConflatedExecutionStatus merges an execution's run state and status code
 * into the colour of its execution block. BuildUrl lets other pages link here with release, build
 * and environment already chosen. CreateChildControls builds everything: the filter goes into the
 * head content, and the banner, tabs and table go into the main content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    /// <summary>
    /// Served at the executions history path, marked with the detailed release view task and placed
    /// under the deployment plans navigation category.
    /// </summary>
    [ApplicationCanonicalUrl("/executions/history")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ReleasesViewDetailed)]
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.DeploymentPlans)]
    internal sealed class ExecutionHistoryPage : ApplicationSimplePageBase
    {
        /// <summary>
        /// Count is a string, so the value "all" can be told apart from a number; the parsing
        /// before the lookup below handles both.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string BuildNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        /// <summary>
        /// Nullable: with no environment in the query, no environment filtering happens and the
        /// database row limit applies directly.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? EnvironmentId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string StageName { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }

        /// <summary>
        /// Links to this page for one application with optional release, build and environment
        /// filters; count, stage and status are never set by this helper.
        /// </summary>
        public static string BuildUrl(int applicationId, string releaseNumber = null, string buildNumber = null, int? environmentId = null)
        {
            return BuildBaseUrl<ExecutionHistoryPage>(
                applicationId,
                Arg("ReleaseNumber", releaseNumber),
                Arg("BuildNumber", buildNumber),
                Arg("EnvironmentId", environmentId)
            );
        }

        protected override void CreateChildControls()
        {
            // The null-conditional access leaves app null when the cache has no such application,
            // and interpolating null yields an empty string in the title.
            var app = ApplicationCache.GetApplication(this.ApplicationId)?.Application_Name;

            this.Title = $"{app} Deployment History";

            // Five header columns; each row below adds its cells in the same order, and the
            // no-results row spans all five.
            var table = new StyledTable(
                new StyledTableHeaderRow("Rel","Bld","Execution","Deployment","Execution Time"))
                {
                    ID = "tblExecutions"
                };
            // Fixed row limits plus "all", which the count parsing below turns into no limit.
            var countDropdown = new Select(
                Enumerable.Select(new[] {25, 50, 100, 250, 500, 1000}, n => new Option(n.ToString())),
                new Option("all", "all"));
            var releasesDropdown = new Select(
                new Option("any", ""),
                Enumerable.Select(DB.Releases_GetReleasesSlim(this.ApplicationId), r => new Option(r.Release_Name, r.Release_Number))
            );
            // Builds are listed per release number, so this dropdown is only filled once a release
            // is chosen.
            var buildsDropdown = new Select(
                new Option("any", "")
            );

            if (!string.IsNullOrEmpty(this.ReleaseNumber)) buildsDropdown.Items.AddRange(Enumerable.Select(DB.Builds_GetBuilds(this.ApplicationId, ReleaseNumber), b => new Option(b.Build_Number)));

            // Collects stage names from valid accessible pipelines and keeps each name's first
            // occurrence with its position in that pipeline, then sorts by position. For example,
            // pipelines [Build, Test, Prod] and [Integration, Prod] give Build(0), Integration(0),
            // Test(1), Prod(2); the stable sort keeps Build before Integration.
            var stagesDropdown = new Select(
                new Option("any", ""),
                Enumerable.Select(
                    Enumerable.OrderBy(
                        Enumerable.Select(
                            Enumerable.GroupBy(
                                Enumerable.SelectMany(
                                    Enumerable.Where(
                                        PipelineCache.GetPipelinesAccessibleToApplication(this.ApplicationId),
                                        p => p.Valid
                                    ),
                                    p => Enumerable.Select(p.Pipeline.Stages,
                                        (s, i) => (Name: s.Name, Index: i))
                                ),
                                s => s.Name
                            ),
                            g => g.First()
                        ),
                        s => s.Index
                    ),
                    s => new Option(s.Name)
                )
            );
            var statusDropdown = new Select(
                new Option("any", ""),
                new Option("normal", Domains.ExecutionStatus.Normal),
                new Option("warning", Domains.ExecutionStatus.Warning),
                new Option("error", Domains.ExecutionStatus.Error)
            );
            // The filter keys use the same names as the query-string properties above, one per
            // dropdown.
            var filter = new SimpleFilter(table)
            {
                {"Count", countDropdown},
                {"ReleaseNumber", releasesDropdown},
                {"StageName", stagesDropdown},
                {"Status", statusDropdown}
            };

            // The build dropdown joins the filter only when a release is chosen, matching its
            // banner section, which is hidden otherwise.
            if (!string.IsNullOrEmpty(this.ReleaseNumber)) filter.Add("BuildNumber", buildsDropdown);

            // The lookup takes no environment (its fourth argument is a build id), so the
            // EnvironmentId query value, when present, filters the rows before the count is applied.
            var count = this.Count == "all" ? (int?)null : AH.ParseInt(this.Count) ?? 25;
            // By operator precedence, "all" gives null, a number such as "100" gives 100, and any
            // value ParseInt yields nothing for falls back to 25. The database limit is passed
            // only when there is no environment. With EnvironmentId 3 and count 25, every matching
            // row is fetched, the rows for environment 3 are kept and the first 25 are taken; a
            // null count takes up to int.MaxValue.
            var executions = DB.Builds_GetStageTargetExecutions(
                this.ApplicationId,
                this.ReleaseNumber,
                this.BuildNumber,
                null,
                this.StageName,
                this.EnvironmentId == null ? count : null,
                this.Status
            ).Where(x => this.EnvironmentId == null || x.Environment_Id == this.EnvironmentId).Take(count ?? int.MaxValue);

            // The local functions below capture the current execution, so each row's promotion and
            // time cells read that row's data.
            foreach (var execution in executions)
            {
                StyledTableCell getPromotionCell()
                {
                    var promotionStatus = execution.PromotionStatus_Name;

                    // A promotion block appears only when the execution has a promotion status
                    // name; its link goes to the build overview and shows the promotion date.
                    if (!string.IsNullOrEmpty(promotionStatus))
                        return new StyledTableCell(
                            new InfoBlock(new SecuredLink
                            {
                                NavigateUrl = Builds.BuildOverviewPage.BuildUrl(execution),
                                EnvironmentId = execution.Environment_Id.GetValueOrDefault(),
                                Tasks = new[] {BuildMasterSecuredTask.DeploymentsExecute},
                                Text = WUtil.FormatUtcDateTime(execution.Promoted_Date)
                            })
                            {
                                // Maps each known promotion status to a block colour; any status
                                // not listed falls back to Suggestion.
                                BlockType = AH.Switch<string, InfoBlockType>(promotionStatus)
                                    .Case(PromotionStatus.AwaitingExecution,
                                        InfoBlockType.Pending)
                                    .Case(PromotionStatus.Completed, InfoBlockType.Success)
                                    .Case(PromotionStatus.Executing, InfoBlockType.Progress)
                                    .Case(PromotionStatus.Failed, InfoBlockType.Error)
                                    .Default(InfoBlockType.Suggestion)
                                    .End(),
                                Solid = false
                            }
                            );

                    return new StyledTableCell("N/A");
                }

                LiteralControl getExecutionTime()
                {
                    var text = "<i>N/A</i>";

                    // A duration is computed only once the execution has an end date; until then
                    // the cell shows N/A in italics.
                    if (execution.ExecutionEnded_Date != null)
                    {
                        var time = execution.ExecutionStart_Date;
                        var span = (execution.ExecutionEnded_Date.Value - time);
                        var totalSeconds = span.TotalMilliseconds / 1000;
                        // For example, a 125.5 s run gives floor(125.5 / 60) = 2 minutes and 125.5
                        // % 60 = 5.50 s, rendered as "2min,&nbsp;5.50s". The non-breaking space is
                        // HTML written out as-is by the LiteralControl.
                        text = $"{Math.Floor(totalSeconds / 60):0}min,&nbsp;{(totalSeconds % 60):0.00}s";
                    }

                    return new LiteralControl(text);
                }

                // With no release id, the release link is hidden and the trailing text shows "-"
                // instead; its URL is still built, with 0 as the id.
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new SecuredLink
                            {
                                NavigateUrl = Pages.Releases.ReleaseOverviewPage.BuildUrl((Privobex.BuildMaster.ApplicationId)execution.Application_Id, execution.Release_Id.GetValueOrDefault()),
                                Tasks = new[] {BuildMasterSecuredTask.ReleasesViewDetailed},
                                Text = execution.Release_Number,
                                Visible = execution.Release_Id.HasValue
                            },
                             (execution.Release_Id.HasValue)?"":"-"
                        ),
                        new StyledTableCell(
                            new SecuredLink
                            {
                                NavigateUrl = Builds.BuildOverviewPage.BuildUrl(execution),
                                Text = execution.Build_Number,
                                Tasks = new[] {BuildMasterSecuredTask.ReleasesViewDetailed}
                            }
                        ),
                        new StyledTableCell(
                            new InfoBlock(new SecuredLink
                            {
                                NavigateUrl = Pages.Executions.ExecutionDetailsPage.BuildUrl(execution.Execution_Id),
                                EnvironmentId = execution.Environment_Id.GetValueOrDefault(),
                                Tasks = new[] {BuildMasterSecuredTask.DeploymentsExecute},
                                Text = WUtil.FormatUtcDateTime(execution.ExecutionStart_Date)
                            })
                            {
                                // The block colour combines run state and status code, with run
                                // state taking precedence.
                                BlockType = GetConflatedExecutionStatus(execution),
                                Solid = false
                            },
                            " in " +
                            execution.PipelineStage_Name + "::" + execution.Environment_Name,
                            " by " + execution.CreatedBy_User_Name
                        ),
                        getPromotionCell(),
                        getExecutionTime()
                    )
                );
            }

            // A single row means only the header is present, so nothing matched and a message
            // spanning all five columns is added.
            if (table.Rows.Count == 1)
                table.Rows.Add(new StyledTableRow(new StyledTableCell("There are no executions that match the search criteria.") { ColumnSpan = 5 }));

            this.HeadContent.Add(filter);
            // The build section is visible only when a release is chosen. The Deployments tab
            // links back here with just the application id, so following it drops the current
            // filters.
            this.MainContent.Add(
                new ApplicationNavigationBanner(
                    this.ApplicationId, Title,
                    new BannerSection("Count:", countDropdown),
                    new BannerSection("Rel:", releasesDropdown),
                    new BannerSection("Bld:", buildsDropdown)
                    {
                        Visible = !string.IsNullOrEmpty(this.ReleaseNumber)
                    },
                    new BannerSection("Stage:", stagesDropdown),
                    new BannerSection("Status:", statusDropdown)
                ),
                new ContentContainer(
                    new UnderlinedTabs(
                        new Tab("Builds", Pages.Builds.ListBuildsPage.BuildUrl(this.ApplicationId)),
                        new Tab("Triggers", ApplicationAutomaticBuildTriggersPage.BuildUrl(this.ApplicationId)),
                        new Tab("Deployments", BuildUrl(this.ApplicationId), true),
                        new Tab("Unit Tests", Builds.BuildTestResultsPage.BuildUrl(this.ApplicationId))
                    ),
                    table
                )
            );
        }

        /// <summary>
        /// Run state is checked before status. An executing run shows Progress, and a pending run
        /// or one with no run state shows Information, whatever its status code; so an executing
        /// run with an error status still shows Progress. For other run states, Error maps to
        /// Error, Warning to ValidationError, Normal to Success, and anything else to Suggestion.
        /// </summary>
        private InfoBlockType GetConflatedExecutionStatus(PipelineStageTargetExecutions_Extended execution)
        {
            if (execution.ExecutionRunState_Code == ExecutionRunState.Executing)
                return InfoBlockType.Progress;
            if (execution.ExecutionRunState_Code == ExecutionRunState.Pending)
                return InfoBlockType.Information;
            if (execution.ExecutionRunState_Code == null)
                return InfoBlockType.Information;
            if (execution.ExecutionStatus_Code == Domains.ExecutionStatus.Error)
                return InfoBlockType.Error;
            if (execution.ExecutionStatus_Code == Domains.ExecutionStatus.Warning)
                return InfoBlockType.ValidationError;
            if (execution.ExecutionStatus_Code == Domains.ExecutionStatus.Normal)
                return InfoBlockType.Success;
            return InfoBlockType.Suggestion;
        }
    }
}
