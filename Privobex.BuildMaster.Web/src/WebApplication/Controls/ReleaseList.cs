/*
 * Loads releases from the database and shows them as a titled, client-sortable table, with one row
 * for each release the current user may read. The query runs lazily on the first read of Releases
 * and reads the filter properties at that moment, so they must be set before then; Initialize
 * reads Releases while building the rows. Each row shows the optional application, the release
 * name colored by status, the latest build, the pipeline, the furthest stage and the latest
 * deployment. An inline script binds the stupidtable sorter to the table and rebinds it after
 * every successful ajax request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.BuildMaster.Web.WebApplication.Resources;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ReleaseOverviewPage = Privobex.BuildMaster.Web.WebApplication.Pages.Releases.ReleaseOverviewPage;

namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    internal sealed class ReleaseList : Div
    {
        /// <summary>
        /// Lazy runs the query once and caches the list, so changing ApplicationId, ReleaseStatus,
        /// PipelineName or Count after the first read of Releases has no effect on what is shown.
        /// </summary>
        private Lazy<IList<Releases_Extended>> getReleases;

        public ReleaseList()
        {
            // The script written in Initialize finds the table through this control's ClientID, so
            // the control needs an id.
            this.IsIdRequired = true;
            this.getReleases = new Lazy<IList<Releases_Extended>>(
                () => Data.DB.Releases_GetReleases(
                    Application_Id: this.ApplicationId,
                    ReleaseStatus_Name: this.ReleaseStatus,
                    Pipeline_Name: this.PipelineName,
                    // The schema has no deployables, so DeployableName filters nothing.
                    Release_Count: this.Count
                )
            );
        }

        /// <summary>
        /// A null Count passes no count to the query and switches the heading from "Latest {Count}
        /// ..." to "All ... Releases".
        /// </summary>
        public int? Count { get; set; } = 25;

        /// <summary>
        /// Initialize reads this twice, once for the rows and once for the empty-message row, but
        /// the Lazy runs only one query.
        /// </summary>
        public IList<Releases_Extended> Releases => this.getReleases.Value;

        public string ReleaseStatus { get; set; }
        public string PipelineName { get; set; }
        public string DeployableName { get; set; }

        /// <summary>
        /// Besides filtering the query, a non-null value shows the resequence and create links and
        /// makes the Release column sort numerically.
        /// </summary>
        public int? ApplicationId { get; set; }
        public int? ApplicationGroupId { get; set; }

        /// <summary>
        /// This hides both the Application header cell and each row's application cell, and sets
        /// the empty row's span to 6 columns instead of 5.
        /// </summary>
        public bool ShowApplicationName { get; set; }

        /// <summary>
        /// Provides the stupidtable script that the inline bindTable function calls.
        /// </summary>
        protected override IEnumerable<ClientResource> GetClientResources()
        {
            yield return WebResources.stupidtable;
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Releases the user cannot read are dropped here, after the query has applied Count,
            // so a limit of 25 can yield fewer than 25 visible rows.
            var releaseRows = from r in this.Releases
                              where WebUserContext.CanPerformTask(
                                  task: BuildMasterSecuredTask.Application_Releases_Read,
                                  applicationId: r.Application_Id
                              )
                              select new StyledTableRow(
                                  new StyledTableCell(
                                      new SecuredLink
                                      {
                                          // The application cell is built for every row but is
                                          // hidden when ShowApplicationName is false, so the
                                          // columns stay aligned with the headers.
                                          Text = r.Application_Name,
                                          NavigateUrl = ApplicationOverviewPage.BuildUrl(r.Application_Id),
                                          Tasks = new[] { BuildMasterSecuredTask.Application_Releases_Read },
                                          ApplicationId = r.Application_Id
                                      }
                                  )
                                  {
                                      Visible = this.ShowApplicationName
                                  },
                                  new StyledTableCell(
                                      new InfoBlock(
                                          new SecuredLink
                                          {
                                              Text = r.Release_Name,
                                              NavigateUrl = ReleaseOverviewPage.BuildUrl(r.Application_Id, r.Release_Id),
                                              Tasks = new[] { BuildMasterSecuredTask.Application_Releases_Read },
                                              ApplicationId = r.Application_Id
                                          }
                                      )
                                      {
                                          // Active maps to Info, Deployed to Success, Cancelled to
                                          // Error, and any other status to Default.
                                          BlockType = r.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Active
                                              ? InfoBlockType.Info
                                              : r.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Deployed
                                                  ? InfoBlockType.Success
                                                  : r.ReleaseStatus_Name == Data.Domains.ReleaseStatus.Cancelled ? InfoBlockType.Error : InfoBlockType.Default,
                                          Solid = false
                                      }
                                  )
                                  {
                                      // The sorter compares the release sequence, not the link
                                      // text, so a release with sequence 10 sorts after one with
                                      // sequence 9 whatever their names are. The deployment cell
                                      // below does the same with its start date in "s" format,
                                      // e.g. 2020-03-05T14:07:00, which sorts correctly as a
                                      // string; a missing date becomes DateTime.MinValue and sorts
                                      // first.
                                      Attributes = { { "data-sort-value", r.Release_Sequence.ToString() } }
                                  },
                                  new StyledTableCell(
                                      r.Latest_Build_Id.HasValue
                                          ? (object)new SecuredLink
                                          {
                                              // Build number 12 shows as "#12"; a release with no
                                              // Latest_Build_Id gets an italic "(none)" instead.
                                              Text ="#" + r.Latest_Build_Number,
                                              NavigateUrl = Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds.BuildOverviewPage.BuildUrl(r.Application_Id, r.Latest_Build_Id.Value),
                                              Tasks = new[] { BuildMasterSecuredTask.Application_Releases_Read },
                                              ApplicationId = r.Application_Id
                                          }
                                          : (object)new I("(none)")
                                  ),
                                  new PipelineHyperlink(r.Application_Id, r.Pipeline_Name),
                                  r.Furthest_PipelineStage_Name == null ? (object)new I("(none)") : new Span(r.Furthest_PipelineStage_Name),
                                  new StyledTableCell(GetConflatedExecutionLink(r))
                                  {
                                      Attributes = { { "data-sort-value", (r.Latest_Execution_Start_Date ?? DateTime.MinValue).ToString("s") } }
                                  }
                              );
            // With Count 25 and ReleaseStatus "Active" the heading reads "Latest 25 Active
            // Releases"; with a null Count it reads "All Active Releases".
            string releaseHeader;
            if (this.Count == null)
                releaseHeader = "All " + this.ReleaseStatus + " Releases";
            else
                releaseHeader = $"Latest {this.Count} {this.ReleaseStatus} Releases";

            // GetValueOrDefault turns a null ApplicationId into 0 in these URLs, but the container
            // holding them is hidden whenever ApplicationId is null.
            this.Controls.Add(
                new TitledContainer(
                    new TitledContainerHeading(
                        releaseHeader,
                        new ActionButtonContainer(
                            new A(ResequenceReleasesPage.BuildUrl(this.ApplicationId.GetValueOrDefault()), "resequence"),
                            " | ",
                            new ModalHyperLink(CreateOrEditReleasePage.BuildUrl(this.ApplicationId.GetValueOrDefault()), "create")
                        )
                        {
                            // Both links need an application id and the user's permission to
                            // create releases in that application.
                            Visible = this.ApplicationId != null && WebUserContext.CanPerformTask(BuildMasterSecuredTask.Application_Releases_Create, applicationId: this.ApplicationId)
                        }
                    ),
                    new StyledTable(
                        new StyledTableHeaderRow(
                            new StyledTableHeaderCell("Application")
                            {
                                Attributes = { { "data-sort", "string" } },
                                Visible = this.ShowApplicationName
                            },
                            new StyledTableHeaderCell("Release")
                            {
                                Attributes = { { "data-sort", this.ApplicationId != null ? "int" : null } }
                            },
                            new StyledTableHeaderCell("Latest Build"),
                            new StyledTableHeaderCell("Pipeline")
                            {
                                Attributes = { { "data-sort", "string" } }
                            },
                            new StyledTableHeaderCell("Furthest Stage")
                            {
                                Attributes = { { "data-sort", "string" } }
                            },
                            new StyledTableHeaderCell("Latest Deployment")
                            {
                                Attributes = { { "data-sort", "string" } }
                            }
                        ),
                        releaseRows,
                        new StyledTableRow(
                            new StyledTableCell("There are no releases matching the specified criteria.")
                            {
                                ColumnSpan = this.ShowApplicationName ? 6 : 5
                            }
                        ) { Visible = this.Releases.Count == 0 }
                    )
                ),
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // The script rebinds after every successful ajax request because a partial
                    // render replaces the table and drops the sort binding; a table still bound (the
                    // notification bar's polls succeed too) is unbound first, so a click sorts once.
                    w.Write(@"
function bindTable() {
    $('#" + this.ClientID + @" table').off('click.stupidtable').stupidtable();
}

// when PartialRender replaces the table, the stupidtable binding is lost; 
// rebind whenever there is a successful ajax request
$(document).ajaxSuccess(function(){
    bindTable();
});

bindTable();
");
                })
            );
        }

        /// <summary>
        /// Returns an italic "(none)" unless the release has both an execution id and a start date.
        /// Otherwise it returns the formatted start date in a block colored by
        /// GetBlockTypeFromConflatedExecutionStatus. The date links to the execution only if the
        /// user may read executions for that application and environment; if not, it is plain text.
        /// </summary>
        private static object GetConflatedExecutionLink(Releases_Extended r)
        {
            if ((r.Latest_Execution_Id == null) || (r.Latest_Execution_Start_Date == null))
                return new I("(none)");

            bool canViewExecution = WebUserContext.CanPerformTask(
                BuildMasterSecuredTask.Release_Executions_Read,
                applicationId: r.Application_Id,
                environmentId: r.Latest_Execution_Environment_Id
            );

            var blockType = GetBlockTypeFromConflatedExecutionStatus(r);

            var formattedDate = WUtil.FormatUtcDateTime(r.Latest_Execution_Start_Date.Value);

            var elem = canViewExecution
                ? (object)new A(Privobex.BuildMaster.Web.WebApplication.Pages.Executions.ExecutionDetailsPage.BuildUrl(r.Latest_Execution_Id.Value), formattedDate)
                : formattedDate;

            return new InfoBlock(elem)
            {
                BlockType = blockType,
                Solid = false
            };
        }

        /// <summary>
        /// Run state is checked before status, so an execution still Executing shows Busy even if
        /// it already has an Error status. A null or Pending run state gives Info. After that
        /// Normal, Warning and Error map to Success, Warning and Error, and anything else gives
        /// Default.
        /// </summary>
        private static InfoBlockType GetBlockTypeFromConflatedExecutionStatus(Releases_Extended r)
        {
            if (r.Latest_Execution_RunState_Code == null)
                return InfoBlockType.Info;

            if (r.Latest_Execution_RunState_Code == Data.Domains.ExecutionRunState.Pending)
                return InfoBlockType.Info;

            if (r.Latest_Execution_RunState_Code == Data.Domains.ExecutionRunState.Executing)
                return InfoBlockType.Busy;

            if (r.Latest_Execution_Status_Code == Data.Domains.ExecutionStatus.Normal)
                return InfoBlockType.Success;

            if (r.Latest_Execution_Status_Code == Data.Domains.ExecutionStatus.Warning)
                return InfoBlockType.Warning;

            if (r.Latest_Execution_Status_Code == Data.Domains.ExecutionStatus.Error)
                return InfoBlockType.Error;

            return InfoBlockType.Default;
        }
    }
}
