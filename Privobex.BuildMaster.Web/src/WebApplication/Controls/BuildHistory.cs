/*
 * Renders a titled table of builds, using the filter properties (application, release, status,
 * count) to query `DB.Builds_GetBuilds` once, when `Initialize` runs. Each build becomes a
 * six-cell row in the header's column order: application, build link, status, latest stage, latest
 * deployment, and a link to deployment history. Two helper methods turn build and execution states
 * into colour block types. When the query returns nothing, the table is hidden and a plain message
 * shows in its place. The heading text follows `BuildCount` and `BuildStatus`.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Security;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class BuildHistory : Div
    {
        public BuildHistory()
        {
            this.IsIdRequired = true;
        }

        public bool ShowApplicationName { get; set; }
        /// <summary>
        /// Passed unchanged to the build query; when null, the heading's "create" link stays
        /// hidden.
        /// </summary>
        public int? ApplicationId { get; set; }
        /// <summary>
        /// Passed to the query and also switches the heading between "Latest {n} … Builds" and "…
        /// Builds".
        /// </summary>
        public int? BuildCount { get; set; }
        /// <summary>
        /// Used as a query filter and in the heading text, where null is replaced by an empty
        /// string.
        /// </summary>
        public string BuildStatus { get; set; }
        public string ReleaseNumber { get; set; }
        /// <summary>Whether each build is named with its release (else by its number alone); true unless set.</summary>
        public bool ShowReleaseColumn { get; set; } = true;
        /// <summary>Whether the table shows its header row; true unless set.</summary>
        public bool ShowColumnNames { get; set; } = true;

        protected override void Initialize()
        {
            // The first header cell is hidden unless application names are shown, just like the
            // first cell of every row, so the columns line up. The last header is blank because it
            // sits above the action links.
            var table = new StyledTable(new StyledTableHeaderRow(new StyledTableHeaderCell("Application") { Visible = this.ShowApplicationName }, "Build", "Status", "Latest Stage", "Latest Deployment", string.Empty) { Visible = this.ShowColumnNames });

            // The same filter values also drive the heading and the create link further down.
            var builds = DB.Builds_GetBuilds(this.ApplicationId, this.ReleaseNumber, this.BuildStatus, this.BuildCount);

            if (!builds.Any())
            {
                // A hidden table makes the "There are no builds to display." paragraph visible,
                // because that paragraph's visibility is the opposite of the table's.
                table.Visible = false;
            }
            else
            {
                foreach (var b in builds)
                {
                    // The build text is "1.2 #3" for release "1.2", build 3 (or "#3" without the
                    // release). The `(object)` cast lets `??` mix the string stage name with an
                    // `I` control, so a null stage shows an italic "(none)".
                    table.Rows.Add(
                        new StyledTableRow(
                            new StyledTableCell(new A(ApplicationOverviewPage.BuildUrl(b.Application_Id), b.Application_Name))
                            {
                                // This cell is hidden rather than left out, so every row keeps six
                                // cells, matching the header.
                                Visible = this.ShowApplicationName
                            },
                            new SecuredLink
                            {
                                Text = (this.ShowReleaseColumn ? b.Release_Name + " #" : "#") + b.Build_Number,
                                NavigateUrl = BuildOverviewPage.BuildUrl(b),
                                Tasks = new[] { BuildMasterSecuredTask.BuildsView },
                                ApplicationId = b.Application_Id
                            },
                            new InfoBlock(b.BuildStatus_Name)
                            {
                                Solid = false,
                                BlockType = GetBlockTypeFromBuildStatus(b.BuildStatus_Name)
                            },
                            (object)b.Latest_PipelineStage_Name ?? new I("(none)"),
                            new StyledTableCell(
                                new InfoBlock(
                                    new SecuredLink
                                    {
                                        NavigateUrl = ExecutionDetailsPage.BuildUrl(
                                            b.Latest_Execution_Id.GetValueOrDefault(),
                                            null
                                        ),
                                        Text = WUtil.FormatUtcDateTime(b.Latest_Promotion_Date, DateTimeFormat.Default),
                                        EnvironmentId = b.Latest_Execution_Environment_Id.GetValueOrDefault(),
                                        ApplicationId = b.Application_Id,
                                        Tasks = new BuildMasterSecuredTask[] { BuildMasterSecuredTask.DeploymentsView },
                                        Visible = b.Latest_Execution_Id != null
                                    }
                                )
                                {
                                    // The block and its link are both hidden when the build has no
                                    // execution. So the 0 that `GetValueOrDefault` puts in the URL
                                    // and environment is never shown; the sibling "(none)" shows
                                    // instead.
                                    Solid = false,
                                    BlockType = GetBlockTypeFromConflatedExecutionStatus(b),
                                    Visible = b.Latest_Execution_Id != null
                                },
                                new I("(none)") { Visible = b.Latest_Execution_Id == null }
                            ),
                            new ActionButtonContainer(
                                new SecuredLink
                                {
                                    Text = "view deployments",
                                    NavigateUrl = ExecutionHistoryPage.BuildUrl(b.Application_Id, b.Release_Number, b.Build_Number),
                                    Tasks = new[] { BuildMasterSecuredTask.DeploymentsView },
                                    ApplicationId = b.Application_Id
                                }
                            )
                        )
                    );
                }
            }

            // An example heading: with BuildCount 5 and BuildStatus "Active" it reads "Latest 5
            // Active Builds"; with no count it reads "Active Builds".
            this.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        this.BuildCount.HasValue ? $"Latest {this.BuildCount} {this.BuildStatus ?? ""} Builds" : $"{this.BuildStatus ?? ""} Builds",
                        new ActionButtonContainer(
                            new ModalHyperLink(CreateBuildPage.BuildUrl(this.ApplicationId.GetValueOrDefault(), this.ReleaseNumber), "create")
                            {
                                // The link needs both an application and the BuildsCreate
                                // permission for it. With no application, the URL is built with 0,
                                // but the link stays hidden.
                                Visible = 
                                    this.ApplicationId != null
                                    && WebUserContext.CanPerformTask(
                                        BuildMasterSecuredTask.BuildsCreate, 
                                        environmentId: null, 
                                        applicationId: this.ApplicationId
                                    )
                            }
                        )
                    ),
                    table,
                    new P("There are no builds to display.") { Visible = !table.Visible }
                )
            );
        }

        /// <summary>
        /// Checks the run state first, so a pending or still-running execution gets Notice or
        /// Information whatever its status. A null run state (no execution) gives Notice. Only
        /// after that does the status decide: Normal becomes Success, Warning becomes Warning,
        /// Error becomes Error. Any other value falls through to Code.
        /// </summary>
        private InfoBlockType GetBlockTypeFromConflatedExecutionStatus(Builds_Extended build)
        {
            if (build.Latest_Execution_RunState_Code == null)
                return InfoBlockType.Notice;

            if (build.Latest_Execution_RunState_Code == ExecutionRunState.Pending)
                return InfoBlockType.Notice;

            if (build.Latest_Execution_RunState_Code == ExecutionRunState.Executing)
                return InfoBlockType.Information;

            if (build.Latest_Execution_Status_Code == ExecutionStatus.Normal)
                return InfoBlockType.Success;

            if (build.Latest_Execution_Status_Code == ExecutionStatus.Warning)
                return InfoBlockType.Warning;

            if (build.Latest_Execution_Status_Code == ExecutionStatus.Error)
                return InfoBlockType.Error;

            return InfoBlockType.Code;
        }

        /// <summary>
        /// Compares exact strings: Active becomes Notice, Deployed becomes Success, Rejected
        /// becomes Error. Null or any other status gives Code.
        /// </summary>
        private InfoBlockType GetBlockTypeFromBuildStatus(string status)
        {
            if (status == Privobex.BuildMaster.Data.Domains.BuildStatus.Active)
                return InfoBlockType.Notice;
            else if (status == Privobex.BuildMaster.Data.Domains.BuildStatus.Deployed)
                return InfoBlockType.Success;
            else if (status == Privobex.BuildMaster.Data.Domains.BuildStatus.Rejected)
                return InfoBlockType.Error;

            return InfoBlockType.Code;
        }
    }
}
