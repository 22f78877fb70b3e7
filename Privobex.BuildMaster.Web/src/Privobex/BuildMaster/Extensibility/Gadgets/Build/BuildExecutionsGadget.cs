/*
 * Builds the gadget's table of a build's executions from a stored-procedure query scoped by the
 * context's application, release and build. Each execution becomes one row: a status icon, a link
 * to its details page labelled with the start time, and the environment it ran against. The icon
 * is chosen by a case-insensitive switch on the status text, and an empty result gets a single
 * message row.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.Web.Controls;

namespace Privobex.BuildMaster.Extensibility.Gadgets.Build
{
    /// <summary>
    /// The two scope values are combined as flags, so the gadget is offered in either scope.
    /// </summary>
    [GadgetProperties("Build Executions", "Details the executions that have occurred.", GadgetScope.Build | GadgetScope.Release)]
    public sealed class BuildExecutionsGadget : GadgetBase
    {
        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            // The header row is the table's first row, which the final row-count check relies on.
            var table = new StyledTable(new StyledTableHeaderRow("Executions"));

            // One row per execution of this build, with no filter on environment or status.
            foreach (var e in StoredProcs.Builds_GetExecutions(context.ApplicationId, context.ReleaseNumber, context.BuildNumber, null, null).Execute())
            {
                // The same text drives both the icon choice and the image's Alt text.
                string title = e.ExecutionStatus_Name;
                // Warnings only change the label of a success, so the status switch below can give
                // it its own icon.
                if ((title == ExecutionStatus.Succeeded) && e.WarningLogEntry_Indicator)
                    title = "Succeeded (with warnings)";

                // Any status text not matched below falls to Disabled. A missing Environment_Id is
                // passed to the link as 0, and a row with no environment name falls back to " (new
                // build)".
                table.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell(
                            new StatusImg() {
                                Status = PrivobexLib.Util.Switch<string, BuildMaster.Web.Controls.StatusType>(title, StringComparer.OrdinalIgnoreCase)
                                    .Case(ExecutionStatus.Canceled, BuildMaster.Web.Controls.StatusType.Warning)
                                    .Case(ExecutionStatus.Executing, BuildMaster.Web.Controls.StatusType.Executing)
                                    .Case(ExecutionStatus.Failed, BuildMaster.Web.Controls.StatusType.Warning)
                                    .Case(ExecutionStatus.Pending, BuildMaster.Web.Controls.StatusType.Normal)
                                    .Case(ExecutionStatus.Succeeded, BuildMaster.Web.Controls.StatusType.Completed)
                                    .Case("Succeeded (with warnings)", BuildMaster.Web.Controls.StatusType.CompletedWarning)
                                    .Default(BuildMaster.Web.Controls.StatusType.Disabled)
                                    .End(),
                                Alt = title
                            },
                            " ",
                            new SecuredLink() {
                                NavigateUrl = ExecutionDetailsPage.BuildUrl(e.Execution_Id),
                                ApplicationId = e.Application_Id,
                                EnvironmentId = e.Environment_Id ?? 0,
                                Tasks = new BuildMaster.Web.Security.SecuredTask[] { 
                                    BuildMaster.Web.Security.SecuredTask.AdminExecutions
                                },
                                Text = WUtil.FormatUtcDateTime(e.ExecutionStart_Date)
                            },
                            Util.CoalesceStr(Util.ConcatNE(" to ", e.Environment_Name), " (new build)")
                        )
                    )
                );
            }

            // The header row counts, so a count of 1 means no executions were added.
            if (table.Rows.Count == 1) //since we always have a header row
                table.Rows.Add(new StyledTableRow("There are no executions for this build."));

            // The table always holds at least two rows: the header plus executions or the message
            // row.
            return table;
        }
    }
}
