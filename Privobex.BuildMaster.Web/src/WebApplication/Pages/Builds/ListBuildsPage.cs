/*
 * Lists builds either across all applications or for one application, with dropdown filters for
 * count, status, and either application or release. The application scope is read from the
 * IApplicationHandler property. When that scope is not global, it is copied into the public
 * ApplicationId used for queries and links. Query arguments feed Builds_GetBuilds, and the nested
 * BuildHistory renders the resulting rows as a table. The same select controls are registered with
 * a SimpleFilter and shown in the banner, and BuildHistory maps build and latest-execution states
 * to colored info blocks.
 */
using System.Linq;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.Layout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using A = Privobex.Web.Controls.SimpleHtml.A;
using ExecutionStatus = Privobex.BuildMaster.Data.Domains.ExecutionStatus;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Builds
{
    [CanonicalUrl("/builds")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ViewApplication)] // this is per-app, but will handle globally too
    [AllowGlobalAccess]
    internal sealed class ListBuildsPage : BuildMasterSimplePage, IApplicationHandler
    {
        public static string BuildUrl(ApplicationId applicationId = default) => BuildUrlBase<ListBuildsPage>(applicationId);

        [QueryStringArgument(IsOptional = true)]
        public string ReleaseNumber { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Count { get; set; }

        [IdQueryStringArgument(IsOptional = true)]
        public ApplicationId ApplicationId { get; set; }

        /// <summary>
        /// Read at the start of CreateChildControls, where IsGlobal on it selects between the
        /// all-builds mode and the single-application mode.
        /// </summary>
        ApplicationId IApplicationHandler.ApplicationId { get; set; }

        protected override void CreateChildControls()
        {
            var global = ((IApplicationHandler)this).ApplicationId.IsGlobal;
            if (!global)
                this.ApplicationId = ((IApplicationHandler)this).ApplicationId;

            this.Title = global ? "All Builds" : $"{this.ApplicationId.Name} Builds";

            // A Status of "any" means no status filter. Count falls back to 25 whenever ParseInt
            // yields no number, for example when the argument is missing.
            var history = new BuildHistory(
                DB.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber, this.Status == "any" ? null : this.Status, Privobex.AH.ParseInt(this.Count) ?? 25),
                global
            );

            // The empty value stands for any application, and the list is filled only in global
            // mode.
            var applicationIdSelect = new Select(new Option("any", string.Empty));
            if (global)
            {
                // Applications are offered only when the current user may view them, which is
                // checked one application at a time.
                applicationIdSelect.Controls.AddRange(
                    ApplicationCache.GetApplications(false)
                        .Where(a => WebUserContext.CanPerformTask(BuildMasterSecuredTask.ViewApplication, application: a.Application_Id))
                        .Select(a => new Option(a.Application_Name, a.Application_Id.ToString()))
                );
            }

            // Option values are the text the Count query argument carries, so a chosen number goes
            // back through ParseInt on the next request.
            var countSelect = new Select(
                from n in new[] { 25, 50, 100, 250, 500 }
                select new Option(n.ToString()),
                new Option("all", "all")
            );

            var statusSelect = new Select(
                new Option("any status", string.Empty),
                BuildStatus.ToArray().Select(s => new Option(s))
            );

            // Releases belong to one application, so in global mode this holds only the "any
            // release" option and is hidden in the banner.
            var releaseSelect = new Select(new Option("any release", string.Empty));
            if (!global)
            {
                releaseSelect.Controls.AddRange(
                    from r in DB.Releases_GetReleasesSlim(this.ApplicationId)
                    select new Option(r.Release_Name, r.Release_Number)
                );
            }

            // Each key is the query argument name its select drives, matching the optional
            // properties above.
            var filter = new SimpleFilter(history)
            {
                { "Count", countSelect },
                { "Status", statusSelect }
            };

            // The application and release filters are exclusive: global mode filters by
            // application, and per-application mode filters by release.
            if (global)
                filter.Add("ApplicationId", applicationIdSelect);
            else
                filter.Add("ReleaseNumber", releaseSelect);

            this.HeadContent.Add(filter);
            // Passes a null application in global mode. The Visible flags mirror the filter
            // choice, so only the relevant selector is shown.
            this.MainContent.Add(new BuildMasterBanner(global ? (ApplicationId)(int?)null : this.ApplicationId, "Builds",
                new BannerSection("Application:", applicationIdSelect) { Visible = global },
                new BannerSection("Release:", releaseSelect) { Visible = !global },
                new BannerSection("Count:", countSelect),
                new BannerSection("Status:", statusSelect)
            ));

            this.MainContent.Add(
                new ContentContainer(
                    history,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(CreateBuildPage.BuildUrl(this.ApplicationId.Id), "Create Build")
                        {
                            Visible = !this.ApplicationId.IsGlobal && WebUserContext.CanPerformTask(BuildMasterSecuredTask.CreateBuild, application: this.ApplicationId)
                        }
                    )
                )
            );
        }

        /// <summary>
        /// Renders one table row per build, or a message when the list is empty. The Application
        /// column appears only in global mode.
        /// </summary>
        private sealed class BuildHistory : Div
        {
            public BuildHistory(System.Collections.Generic.IList<Builds_Extended> builds, bool global)
            {
                this.IsIdRequired = true;
                if (builds.Count > 0)
                {
                    var table = new StyledTable(
                        new StyledTableHeaderRow("Application", "Build", "Status", "Latest Stage", "Latest Deployment", string.Empty)
                    );
                    // The header is built with all six columns, and per-application mode then
                    // drops the first one so it lines up with rows that skip the application cell.
                    if (!global)
                        table.Rows[0].Cells.RemoveAt(0);

                    foreach (var b in builds)
                    {
                        var row = new StyledTableRow();
                        if (global)
                            row.AddCell(new A(ApplicationOverviewPage.BuildUrl(b.Application_Id), b.Application_Name));
                        row.AddCell(new A(BuildOverviewPage.BuildUrl(b), b.Release_Name + " #" + b.Build_Number));
                        row.AddCell(new InfoBlock(b.BuildStatus_Name) { Solid = false, BlockType = this.GetBlockTypeFromBuildStatus(b.BuildStatus_Name) });
                        // The object cast lets ?? choose between a stage-name string and an italic
                        // placeholder control.
                        row.AddCell(b.Latest_PipelineStage_Name ?? (object)new I("(none)"));
                        // The deployment cell links to the latest execution and is colored by its
                        // state. Builds with no execution get a placeholder.
                        if (b.Latest_Execution_Id != null)
                        {
                            row.AddCell(
                                new InfoBlock(
                                    new A(ExecutionDetailsPage.BuildUrl(b.Latest_Execution_Id.GetValueOrDefault()),
                                    WUtil.FormatUtcDateTime(b.Latest_Promotion_Date))
                                )
                                {
                                    Solid = false,
                                    BlockType = this.GetBlockTypeFromConflatedExecutionStatus(b)
                                }
                            );
                        }
                        else
                        {
                            row.AddCell(new I("(none)"));
                        }
                        // The link is secured with ViewExecution on the build's own application,
                        // which matters in global mode where rows span applications.
                        row.AddCell(
                            new ActionButtonContainer(
                                new A(
                                    ExecutionHistoryPage.BuildUrl(b.Application_Id, b.Release_Number, b.Build_Number),
                                    "view deployments"
                                ).ToSecuredLink(BuildMasterSecuredTask.ViewExecution, b.Application_Id, null, null)
                            )
                        );

                        table.Rows.Add(row);
                    }

                    this.Controls.Add(table);
                }
                else
                    this.Controls.Add(new P("There are no builds to display."));
            }

            /// <summary>
            /// Run state takes precedence over outcome. A missing or pending run maps to
            /// Evaluation, and an executing run maps to Running. Only other run states are colored
            /// by status code, and an unmatched status gives Unknown. For example, run state
            /// Executing with status Error still shows as Running.
            /// </summary>
            private InfoBlockType GetBlockTypeFromConflatedExecutionStatus(Builds_Extended build)
            {
                if (build.Latest_Execution_RunState_Code == null)
                    return InfoBlockType.Evaluation;
                if (build.Latest_Execution_RunState_Code == ExecutionRunState.Pending)
                    return InfoBlockType.Evaluation;
                if (build.Latest_Execution_RunState_Code == ExecutionRunState.Executing)
                    return InfoBlockType.Running;
                if (build.Latest_Execution_Status_Code == ExecutionStatus.Normal)
                    return InfoBlockType.Success;
                if (build.Latest_Execution_Status_Code == ExecutionStatus.Warning)
                    return InfoBlockType.Warning;
                if (build.Latest_Execution_Status_Code == ExecutionStatus.Error)
                    return InfoBlockType.Error;

                return InfoBlockType.Unknown;
            }

            /// <summary>
            /// Active maps to Evaluation, Deployed to Success, and Rejected to Error. Any other
            /// status, including null, maps to Unknown.
            /// </summary>
            private InfoBlockType GetBlockTypeFromBuildStatus(string status)
            {
                if (status == BuildStatus.Active)
                    return InfoBlockType.Evaluation;
                if (status == BuildStatus.Deployed)
                    return InfoBlockType.Success;
                if (status == BuildStatus.Rejected)
                    return InfoBlockType.Error;

                return InfoBlockType.Unknown;
            }
        }
    }
}
