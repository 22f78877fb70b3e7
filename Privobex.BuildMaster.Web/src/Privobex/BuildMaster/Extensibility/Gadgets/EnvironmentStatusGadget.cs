/*
 * Builds the environment status gadget, which is a styled table of the application's latest
 * deployed releases. Each row shows the environment with a status icon, the release number, a link
 * to the build and a link to the execution. The full-size and half-size entry points both call one
 * builder. The two sizes differ only in the header layout and in the build link text. Rows come
 * from the Environments_LatestDeployedReleases table of the application overview data set, and
 * GetStatus maps each row's promotion status name to an icon state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Gadgets;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Applications.Builds;
using Privobex.BuildMaster.Web.WebApplication.Applications.Executions;

namespace Privobex.BuildMaster.Extensibility.Gadgets
{
    [GadgetProperties(
        "Environment Status",
        "Displays a table showing which builds and releases are in which environments.",
        GadgetScope.ApplicationSpecific)]
    public sealed class EnvironmentStatusGadget : GadgetBase
    {
        public EnvironmentStatusGadget()
        {
        }

        public override Control CreateFullSizeGadgetControl(GadgetContext context)
        {
            return this.CreateGadgetControl(context, true);
        }

        public override Control CreateHalfSizeGadgetControl(GadgetContext context)
        {
            return this.CreateGadgetControl(context, false);
        }

        private Control CreateGadgetControl(GadgetContext context, bool fullSize)
        {
            // Reading Value throws InvalidOperationException when the context carries no
            // application id; the gadget is declared application specific in its attribute.
            int applicationId = context.ApplicationId.Value;

            var perms1 = WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ReleaseView);
            var perms2 = WebUserContext.Current.IsAuthorizedForTask(SecuredTask.BuildView);

            var environmentIds = new List<int>();
            foreach (DataRow environment in StoredProcs.Environments_GetEnvironments(applicationId).ExecuteDataTable().Rows)
            {
                if (!environmentIds.Contains((int)environment["Environment_Id"])
                    && WebUserContext.Current.IsAuthorizedForTask(SecuredTask.ExecutionView, (int)environment["Environment_Id"]))
                    environmentIds.Add((int)environment["Environment_Id"]);
            }

            // Only the Environments_LatestDeployedReleases table is read below. The DataSet is
            // disposed when the method returns, after every cell value has been copied into
            // controls.
            using (DataSet ds = StoredProcs.Dashboards_ApplicationOverview(applicationId).ExecuteDataSet("Applications_Extended", "Releases_Extended", "Builds_Extended", "Environments_LatestDeployedReleases", "EnvironmentServers_Extended", "WorkflowSteps_Extended"))
            {
                var latestDeployedReleases = ds.Tables["Environments_LatestDeployedReleases"];

				var table = new BuildMasterStyledTable().AddHeaderRow();

				// Full size shows one header cell spanning all four columns, while half size
				// labels each column, so the body rows always have four cells.
				if (fullSize)
                    table.AddHeaderCell("Latest Deployed Releases").ColSpanLastCell(4);
                else
                    table.AddHeaderCell("Environment").AddHeaderCell("Release").AddHeaderCell("Build").AddHeaderCell("Execution");

				// With no rows, a single message row spanning the four columns is added, and the
				// loop below adds nothing.
				if (latestDeployedReleases.Rows.Count == 0)
					table.AddRow().AddCell("There are no releases to display.").ColSpanLastCell(4);

				foreach (DataRow lr in latestDeployedReleases.Rows)
				{
					table.AddRow();

					// The first cell holds the status icon, a non-breaking space and the
					// HTML-encoded environment name.
					table.AddCell(
						new StatusImage() { Status = GetStatus(lr["PromotionStatus_Name"].ToString()) },
						new LiteralControl("&nbsp;"),
						new HtmlEncodedLiteral(lr["Environment_Name"].ToString()));

					// The release number control is hidden when the Release_Number column is
					// DBNull.
					table.AddCell(
						new ReleaseNumber(lr) { Visible = !Convert.IsDBNull(lr["Release_Number"]) });

					// The URL and text are still built when Build_Number is DBNull, because
					// ToString gives an empty string, but the link is hidden in that case. Full
					// size reads "Build 42" and half size reads only "42".
					table.AddCell(
						new SecuredLink()
						{
							NavigateUrl = WUtil.RoutedUrl<Build>(applicationId, "releaseNumber=" + HttpUtility.UrlEncode(lr["Release_Number"].ToString()), "buildNumber=" + HttpUtility.UrlEncode(lr["Build_Number"].ToString())),
							Text = (fullSize ? "Build " : "") + lr["Build_Number"].ToString(),
							Tasks = new SecuredTask[] { SecuredTask.BuildView },
							Visible = !object.Equals(lr["Build_Number"], DBNull.Value)
						});

					// A DBNull start date becomes null through the nullable cast before it is
					// formatted. The (int) cast throws if Environment_Id is DBNull. The
					// environment id is given to the link together with the ExecutionView task.
					table.AddCell(
						new SecuredLink()
						{
							NavigateUrl = WUtil.RoutedUrl<ExecutionDetails>(applicationId, "executionId=" + lr["Execution_Id"]),
							Text = WUtil.FormatUtcDateTime(lr["ExecutionStart_Date"] as DateTime?),
							EnvironmentId = (int)(lr["Environment_Id"]),
							Tasks = new SecuredTask[] { SecuredTask.ExecutionView },
							Visible = !object.Equals(lr["Execution_Id"], DBNull.Value)
						});
				}

				return table;
			}
        }

        /// <summary>
        /// Any other name, including the empty string produced from a DBNull column, falls through
        /// to None.
        /// </summary>
        private static StatusImage.Statuses GetStatus(string s)
        {
            switch (s)
            {
                case "AwaitingExecution":
                    return StatusImage.Statuses.Preparing;
                case "Completed":
                    return StatusImage.Statuses.Success;
                case "Executing":
                    return StatusImage.Statuses.Executing;
                case "Failed":
                    return StatusImage.Statuses.Failed;
                default:
                    return StatusImage.Statuses.None;
            }
        }
    }
}
