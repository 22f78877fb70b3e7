/*
 * Lets a user allowed to manage deployments set a stored execution to a different status from a
 * modal window. Each build loads the execution named by the ExecutionId query argument, shows its
 * application, start date and status, and offers every other status in a list. The Set Status
 * postback writes the chosen code and closes the modal. BuildUrl makes the link that fills
 * ExecutionId.
 */
using System.Linq;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.Data;
using Privobex.Diagnostics;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions
{
    [CanonicalUrl("/executions/edit-status")]
    [Privobex.Web.PageFree.ModalPage(Width = 650, Height = 500)]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageDeployment)]
    internal sealed class EditExecutionStatusPage : BuildMasterPage
    {
        /// <summary>
        /// Bound from the query string with no IsOptional flag; both the load and the status update
        /// key on this value.
        /// </summary>
        [QueryStringArgument]
        public int ExecutionId { get; set; }

        public static string BuildUrl(int executionId)
        {
            // Pairs the ExecutionId argument name with the value, so the link fills the same
            // property this page binds.
            return BuildBaseUrl<EditExecutionStatusPage>(Arg(nameof(ExecutionId), executionId));
        }

        protected override void CreateChildControls()
        {
            // Loaded on every request, including the postback from Set Status, so the list and
            // details reflect the stored status.
            var exec = Privobex.BuildMaster.Data.DB.Executions_GetExecution(this.ExecutionId);
            this.Title = "Edit Execution Status";

            var table = new StyledTable(
                new StyledTableRow("Application:", exec.Application_Name),
                new StyledTableRow("Start date:", WUtil.FormatUtcDateTime(exec.Start_Date)),
                new StyledTableRow("Current status:", ExecutionStatus.GetName(exec.ExecutionStatus_Code))                
            );

            // The current status is left out, so any choice changes the status.
            var ddlStatus = new SelectList(
                ExecutionStatus.GetValues()
                    .Where(v => v != exec.ExecutionStatus_Code)
                    .Select(v => new SelectListItem(ExecutionStatus.GetName(v), v))
            );

            var btnSave = new PostBackButtonLink
            {
                InnerText = "Set Status"
            };
            // The handler captures ddlStatus from this pass, so SelectedValue comes from the list
            // rebuilt on the postback, which leaves out the stored status.
            btnSave.Click += (s, e) =>
            {
                // Writes the chosen status directly and closes the modal, passing true to the
                // opener.
                Privobex.BuildMaster.Data.DB.AdminEdit_UpdateExecutionStatus(this.ExecutionId, ddlStatus.SelectedValue);
                this.CloseModalWindow(true);
            };

            this.MainContent.Add(
                new TitledContainer("Execution Details", table),
                new SlimFormField("New status:", ddlStatus),
                new ActionButtonContainer(
                    btnSave,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
