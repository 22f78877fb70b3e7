/*
 * Renders an application's release history page. A filter bar holds a count, a status, a pipeline
 * and a deployable dropdown plus a "Manage Sequencing" checkbox, and their selected values are
 * passed to a ReleaseHistory control. Create Release buttons appear above and below the list when
 * the user may manage releases. When the checkbox is shown and checked, the static AJAX handler
 * ResequenceRelease is handed to the list as its sort callback. Each drag of a row then posts row
 * ids that the handler converts into release sequence numbers before saving the move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using static Privobex.BuildMaster.Web.Controls.SortableStyledTable;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls.CoreLayout;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Elem = Privobex.Web.Controls.SimpleHtml;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases
{
    [ApplicationNavigationCategory(PrimaryApplicationNavigationCategory.Builds)]
    [ApplicationCanonicalUrl("/releases/history")]
    [Tag("releases")]
    [SecuredTaskRequired(SecuredTask.ViewReleases_Level1)]
    internal sealed class AllReleasesPage : ApplicationPageBase
    {
        /// <summary>
        /// Optional pipeline id from the query string, used only to preselect the pipeline
        /// dropdown.
        /// </summary>
        [QueryStringArgument(IsOptional = true)]
        public int? WorkflowId { get; set; }

        /// <summary>
        /// The older schema's application setting; applications here have none and always allow several
        /// active releases, as the built release list does.
        /// </summary>
        private bool AllowMultipleActiveReleases => true;

        /// <summary>
        /// Adds workflowId as the WorkflowId query argument, which is read back into the WorkflowId
        /// property when the page is opened from the link.
        /// </summary>
        public static string BuildUrl(int applicationId, int? workflowId = null)
        {
            return ApplicationPageBase.BuildBaseUrl<AllReleasesPage>(applicationId, Arg("WorkflowId", workflowId));
        }

        protected override void CreateChildControls()
        {
            this.Title = this.ApplicationName + " - All Releases";

            // All dropdowns and the checkbox are attached to this one filter, and their selected
            // values are read further down in this same method to decide what the list shows.
            var filter = new SlimFilter();

            var countDropDown = new SlimFilterCountDropDown(filter);

            var statusDropDown = new SlimFilterDropDown(filter);
            // The empty value marks "no filter", and the resequencing check below compares against
            // that empty string.
            statusDropDown.Items.Add(new ListItem("any status", ""));
            statusDropDown.Items.AddRange(
                (from status in ReleaseStatus.ToArray()
                select new ListItem(status)).ToArray()
            );

            var workflowDropDown = new SlimFilterDropDown(filter);
            workflowDropDown.Items.Add(new ListItem("any pipeline", ""));
            workflowDropDown.Items.AddRange(
                (from w in DB.Pipelines_GetPipelines().Where(p => p.Application_Id == null || p.Application_Id == this.ApplicationId)
                select new ListItem(w.Pipeline_Name, w.Pipeline_Id.ToString())).ToArray()
            );
            // A null WorkflowId gives "" from Nullable ToString, which selects the "any pipeline"
            // item.
            workflowDropDown.SelectedValue = this.WorkflowId.ToString();

            var deployableDropDown = new SlimFilterDropDown(filter);
            deployableDropDown.Items.Add(new ListItem("any deployable", ""));
            deployableDropDown.Items.AddRange(
                (from d in DB.Applications_GetDeployables(this.ApplicationId)
                orderby d.Deployable_Name
                select new ListItem(d.Deployable_Name, d.Deployable_Id.ToString())).ToArray()
            );

            // Decides whether the resequencing checkbox may be shown at all.
            bool canManageReleases = WebUserContext.CanPerformTask(SecuredTask.ManageReleases_Level1, applicationId: this.ApplicationId);

            var chkResequence = new SlimFilterCheckBox(filter)
            {
                ID = "chkEnableRequencing",
                Text = "Manage Sequencing"
            };
            chkResequence.Style.Add("float", "right");

            filter.Controls.Add(
                new Elem.H3("Filter:"),
                new Elem.Span("Count:"),
                countDropDown,
                new Elem.Span("Status:"),
                statusDropDown,
                new Elem.Span("Workflow:"),
                workflowDropDown,
                new Elem.Span("Deployable:"),
                deployableDropDown,
                chkResequence
            );

            // Resequencing is offered only when status, pipeline and deployable are all unfiltered. The
            // reversed-id mapping in ResequenceRelease assumes the list covers every release of
            // the application in sequence order.
            bool showResequence = canManageReleases && statusDropDown.SelectedValue == "" && workflowDropDown.SelectedValue == "" && deployableDropDown.SelectedValue == "";
            chkResequence.Visible = showResequence;

            // A null delegate leaves the list unsortable. It is set only when the checkbox is both
            // visible and checked.
            Action<HttpContext> makeSortableDelegate = null;
            if (showResequence && chkResequence.Checked)
            {
                makeSortableDelegate = ResequenceRelease;
            }

            // This is the same task check as canManageReleases, so both Create Release buttons
            // follow the same permission.
            bool canCreateRelease = WebUserContext.CanPerformTask(SecuredTask.ManageReleases_Level1, applicationId: this.ApplicationId);
            // disable the create button if there are active releases and we don't allow multiple active releases
            canCreateRelease = canCreateRelease && (!(DB.Releases_GetReleasesSlim(this.ApplicationId, ReleaseStatus.Active, 1)).Any() || this.AllowMultipleActiveReleases);

            this.MainContent.Add(
                new SHIM__Breadcrumb
                {
                    {this.ApplicationName, ApplicationOverviewPage.BuildUrl(this.ApplicationId)},
                    {"All Releases", "" }
                }.ToBanner(false),
                new ContentContainer(
                    filter,
                    new InfoBox(
                        InfoBoxType.Warning,
                        new P(
                            new Element("strong", "Resequence Warning:"),
                            " In addition to changing the display ordering, " +
                            "resequencing releases can alter the behavior of configuration file deployments and change script execution order. " +
                            "If this application has had existing configuration file or change script deployments, use caution when resequencing releases."
                        )
                    )
                    {
                        // The warning follows only the checkbox's Checked state.
                        Visible = chkResequence.Checked
                    },
                    new ActionButtonContainer(
                        new Div(
                            new ElementAttribute("style", "margin-bottom: 5px;"),
                            new OpenModalButtonLink
                            {
                                InnerText = "Create Release",
                                Href = CreateOrEditReleasePage.BuildUrl(this.ApplicationId),
                                Visible = canCreateRelease
                            }
                        )
                    ),
                    new ReleaseHistory
                    {
                        ApplicationId = this.ApplicationId,
                        DeployableId = AH.ParseInt(deployableDropDown.SelectedValue),
                        ReleaseCount = countDropDown.Count,
                        ReleaseStatus = statusDropDown.SelectedValue,
                        PipelineId = AH.ParseInt(workflowDropDown.SelectedValue),
                        ShowColumnNames = true,
                        MakeSortableDelegate = makeSortableDelegate,
                    },
                    new ActionButtonContainer(new OpenModalButtonLink
                    {
                        InnerText = "Create Release",
                        Href = CreateOrEditReleasePage.BuildUrl(this.ApplicationId),
                        Visible = canCreateRelease
                    })
                )
            );
        }

        /// <summary>
        /// AJAX endpoint for drag-reordering rows. It needs the manage-releases task, and
        /// exceptions are written back as text.
        /// </summary>
        [AjaxMethod, WriteExceptionsAsText]
        [SecuredTaskRequired(SecuredTask.ManageReleases_Level1)]
        private static void ResequenceRelease(HttpContext context)
        {
            var args = SortableStyledTableArgs.Parse(context);
            try
            {
                // Loads every release of the application, unfiltered, so that Count is the total
                // number of releases.
                var releases = DB.Releases_GetReleasesSlim(args.ApplicationId);

                // Converts row ids to sequence numbers as Count + 1 - id. With 5 releases, Id "2"
                // gives oldSeq 4 and SwappedId "5" gives newSeq 1.
                int oldSeq = releases.Count + 1 - int.Parse(args.Id);
                int newSeq = releases.Count + 1 - int.Parse(args.SwappedId);

                // First throws if no release has oldSeq, and that exception is wrapped by the
                // catch below.
                string releaseToMove = releases.Where(r => r.Release_Sequence == oldSeq).Select(r => r.Release_Number).First();
                // Moves the release found by number to newSeq.
                DB.Releases_ResequenceRelease(args.ApplicationId, releaseToMove, newSeq);
            }
            catch (Exception ex)
            {
                // Every failure, including int.Parse on a non-numeric id, is rethrown with both
                // ids and the slot index in its message, and the original is kept as the inner
                // exception.
                throw new Exception(string.Format("An unexpected error occurred while trying to resequence Release {0} to Release {1} (in slot {2}): {3}.",
                    args.Id,
                    args.SwappedId,
                    args.Index,
                    ex.Message),
                    ex
                );
            }
        }
    }
}
