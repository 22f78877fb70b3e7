/*
 * Lists the active builds whose next pipeline stage is still waiting on the signed-in user's
 * approval. CreateChildControls adds a breadcrumb, asks GetOpenApprovals for the rows and renders
 * them into a six-column table, or into a single message row when there are none. GetOpenApprovals
 * loads active builds, resolves each build's pipeline through PipelineCache and finds the stage
 * after the build's latest one. It then checks that stage's approval status against the current
 * user's name and group membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Privobex.BuildMaster.Data.DB;
using Privobex.BuildMaster.DataModels;
using Privobex.BuildMaster.Pipelines;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using HttpArgs = Privobex.Web.HttpArgs;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Users
{
    /// <summary>
    /// The page has no query arguments, and its rows depend only on the user in WebUserContext.
    /// </summary>
    [PageTitle("My Approvals")]
    [CanonicalUrl("/users/open-approvals")]
    internal sealed class OpenApprovalsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Holds one table row: the build record, its loaded pipeline, the stage after the build's
        /// latest stage, and the approval description to show.
        /// </summary>
        private sealed class OpenApproval
        {
            public OpenApproval(Data.Tables.Builds_Extended build, PipelineLoadResults pipelineData, PipelineStage nextStage, string description)
            {
                this.Build = build;
                this.PipelineData = pipelineData;
                this.NextStage = nextStage;
                // A null description is stored as empty text so the table cell always gets a
                // string.
                this.Description = description ?? string.Empty;
            }
            
            public PipelineLoadResults PipelineData { get; }
            public Data.Tables.Builds_Extended Build { get; }
            public PipelineStage NextStage { get; }
            public string Description { get; }
        }

        public static string BuildUrl() => HttpArgs.HttpArgumentProvider.BuildUrl<OpenApprovalsPage>();

        protected override void CreateChildControls()
        {
            this.MainContent.Add(
                new BreadcrumbBanner()
                {
                    { "System Overview", BuildMasterOverviewPage.BuildUrl() },
                    { "My Approvals" }
                }
            );

            // The list is built before the table, so an empty result only produces the header and
            // the message row.
            var approvals = GetOpenApprovals(WebUserContext.UserInfo);

            // The sixth header cell is blank and sits above the approve links; the empty-state row
            // spans the same six columns.
            var table = new StyledTable(new StyledTableHeaderRow("Application", "Pipeline", "Next Stage", "Build", "Description", new StyledTableHeaderCell()));
            foreach (var approval in approvals)
            {
                // The application link and the "-" placeholder test the same nullable value with
                // opposite results, so only one of them is visible. The release link falls back to
                // release id 0 through GetValueOrDefault when the build has no release, but the
                // same HasValue test then hides it. The approve cell is a plain anchor to the same
                // build overview URL as the build number link.
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new SecuredLink()
                            {
                                Text = approval.Build.Application_Name, 
                                NavigateUrl = ApplicationOverviewPage.BuildUrl(approval.Build.Application_Id), 
                                ApplicationId = approval.Build.Application_Id, 
                                Tasks = new [] { BuildMasterSecuredTask.Builds_View }, 
                                HideIfUnauthorized = false, 
                                Visible = ((int?)approval.Build.Application_Id).HasValue
                            },
                            new LiteralHtml("-") { Visible = !((int?)approval.Build.Application_Id).HasValue }
                        ),
                        new PipelineHyperlink(approval.PipelineData),
                        approval.NextStage.Name,
                        new SimpleHtml.Div(
                            new SecuredLink()
                            {
                                Text = approval.Build.Release_Name,
                                NavigateUrl = ReleaseOverviewPage.BuildUrl(approval.Build.Application_Id, approval.Build.Release_Id.GetValueOrDefault()),
                                ApplicationId = approval.Build.Application_Id,
                                Tasks = new[] { BuildMasterSecuredTask.Builds_View },
                                HideIfUnauthorized = false,
                                Visible = approval.Build.Release_Id.HasValue
                            },
                            new SecuredLink()
                            {
                                Text = "#" + approval.Build.Build_Number,
                                NavigateUrl = BuildOverviewPage.BuildUrl(approval.Build),
                                ApplicationId = approval.Build.Application_Id,
                                Tasks = new[] { BuildMasterSecuredTask.Builds_View },
                                HideIfUnauthorized = false
                            }
                        ),
                        approval.Description,
                        new SimpleHtml.A
                        {
                            InnerText = "approve",
                            Href = BuildOverviewPage.BuildUrl(approval.Build)
                        }
                    )
                );
            }

            // The container is added before the empty check, and the message row below goes into
            // the same table object, so it still appears in the container.
            this.MainContent.Add(new ContentContainer(table));
            // The header is the first row, so one row means no approvals were added.
            if (table.Rows.Count <= 1)
            {
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("There are no approvals required by you at this time.") { ColumnSpan = 6 }
                    )
                );
            }
        }

        /// <summary>
        /// A build is kept only if it has a pipeline name that PipelineCache resolves to a
        /// pipeline, and TryGetNextStage returns a stage after the one named by
        /// Latest_PipelineStage_Name. It also needs an open approval for the current user. That is
        /// either a user approval with no Received value whose name matches the user's name,
        /// ignoring case, or a group approval the user belongs to, with fewer receipts than its
        /// Count and none of them from this user. Example: a group needing 2 approvals with 1
        /// received from someone else still counts, but not if that 1 came from this user.
        /// </summary>
        private static IReadOnlyList<OpenApproval> GetOpenApprovals(IUserDirectoryUser user)
        {
            // Each Select wraps the previous anonymous object under a field named a, so later
            // steps reach earlier values through chains of a. In the final Select, nine a steps
            // lead back to the first object's b, and six lead to the object holding nextStage. The
            // description comes from the first matching user approval, or else from the first
            // matching group approval.
            using (var db = new Context())
            {
                // The final ToList must run inside this using block, because each BuildModel is
                // built with this context and the query is lazy until then. The first ToList makes
                // the remaining steps run in memory, so they can call PipelineCache and
                // BuildModel, which the database query could not.
                return db.Builds_GetBuilds(null, null, Data.Domains.BuildStatus.Active, null)
                    .ToList()
                    .Where(b => b.Pipeline_Name != null)
                    .Select(b => new { b, pipelineData = PipelineCache.GetPipeline((ApplicationId)b.Application_Id, b.Pipeline_Name) })
                    .Select(a => new { a, pipeline = a.pipelineData.Pipeline })
                    .Where(a => a.pipeline != null)
                    .Select(a => new { a, latestStage = a.pipeline.Stages.FirstOrDefault(s => s.Name == a.a.b.Latest_PipelineStage_Name) })
                    .Select(a => new { a, nextStage = a.a.pipeline.TryGetNextStage(a.latestStage) })
                    .Where(a => a.nextStage != null)
                    .Select(a => new { a, buildmodel = new BuildModel(a.a.a.a.b.Build_Id, db) })
                    .Select(a => new { a, status = a.buildmodel.GetApprovalStatus(a.a.nextStage) })
                    .Select(a => new
                    {
                        a,
                        userApprovals = a.status.UserApprovals.Where(u => u.Received == null && string.Equals(u.Approval.Name, WebUserContext.UserInfo.Name, StringComparison.OrdinalIgnoreCase)).ToList()
                    })
                    .Select(a => new
                    {
                        a,
                        groupApprovals = a.a.status.GroupApprovals.Where(g => (g.Received.Count < g.Approval.Count && !g.Received.Any(r => string.Equals(r.UserName, WebUserContext.UserInfo.Name, StringComparison.OrdinalIgnoreCase)) && WebUserContext.UserInfo.IsMemberOfGroup(g.Approval.Name))).ToList()
                    })
                    .Where(a => a.a.userApprovals.Count + a.groupApprovals.Count > 0)
                    .Select(a => new { a, description = a.a.userApprovals.FirstOrDefault()?.Approval.Description ?? a.groupApprovals.FirstOrDefault()?.Approval.Description })
                    .Select(a => new OpenApproval(a.a.a.a.a.a.a.a.a.b, a.a.a.a.a.a.a.a.a.pipelineData, a.a.a.a.a.a.nextStage, a.description))
                    .ToList()
                    .AsReadOnly();
            }
        }
    }
}
