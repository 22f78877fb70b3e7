/*
 * OpenManualActions forwards its requests to OpenTasks, and OpenTasks lists the manual tasks in
 * progress for the signed-in user. OpenTasks makes one stored-procedure call with the user name
 * and group list. It then builds one two-column table per returned row, with links to the
 * application, release, build and execution, and a Mark Complete link for that action. An info box
 * replaces the tables when the call returns no rows. Neither page asks for a task permission; each
 * link states the task it needs.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Releases;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.Controls.Admin;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Users
{
    /// <summary>
    /// Kept only so older links still resolve, by sending them to the tasks page.
    /// </summary>
    [Tag("deployment-plans")]
    [Tag("actions")]
    [Tag("users")]
    [Obsolete("OpenManualActions is obsolete and now redirects to OpenManualTasks")]
    internal sealed class OpenManualActions : LegacyPageBase
    {
        /// <summary>
        /// An empty list means this page demands no task of its own before redirecting.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new SecuredTask[] { };

        /// <summary>
        /// Hooked to PreInit, the earliest page lifecycle event, so the redirect happens before any
        /// child controls are created.
        /// </summary>
        public OpenManualActions()
        {
            // Passing true ends the response, so nothing of this page is rendered after the
            // redirect.
            this.PreInit += (s, e) => this.Response.Redirect(WUtil.RoutedUrl<OpenTasks>(), true);
        }
    }

    /// <summary>
    /// Lists the signed-in user's manual tasks in progress, each with a link to mark it complete.
    /// </summary>
    [Tag("deployment-plans")]
    [Tag("actions")]
    [Tag("users")]
    [PageTitle("My Tasks")]
    internal sealed class OpenTasks : LegacyPageBase
    {
        /// <summary>
        /// Access rests on the Tasks set on each row's SecuredLink rather than on a page-level
        /// task.
        /// </summary>
        protected override SecuredTask[] TasksPerformed => new SecuredTask[] { };

        /// <summary>
        /// Shows one table per manual task in progress that is assigned to the user or to one of
        /// their groups.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Runs the base build first, so whatever it adds to the page comes ahead of the
            // breadcrumb and tables.
            base.CreateChildControls();

            // The breadcrumb leads back to the system overview; the final entry, for this page,
            // has an empty URL.
            this.MainContent.Add(
                new Breadcrumb()
                {
                    { "System Overview", BuildMasterOverviewPage.BuildUrl() },
                    { "My Tasks", string.Empty }
                }
            );

            // Groups are passed as a single comma-joined string; with no groups an empty string is
            // sent.
            var dt = Privobex.BuildMaster.Data.StoredProcs.Executions_GetManualActionsInProgressForUser(WebUserContext.Current.UserInfo.UserName, string.Join(",", WebUserContext.Current.UserInfo.Groups)).ExecuteDataTable();
            // Each row is one manual action. Values read with direct casts are expected to be
            // present, while the start date is read with as, so a missing date reaches
            // FormatUtcDateTime as null.
            foreach (DataRow row in dt.Rows)
            {
                // A fresh table per row keeps each task's details in its own block. The release
                // link also makes one extra database call per row through Releases_GetReleaseSlim,
                // turning the release number into the Release_Id that the overview URL needs.
                var table = new BuildMasterStyledTable();
                // The header cell and the last row span both columns so they line up with the
                // label/value pairs beneath.
                table
                    .AddHeaderRow()
                    .AddHeaderCell((string)row["Task_Name"])
                    .ColSpanLastCell(2)
                    .AddRow()
                    .AddCell("Opened On")
                    .WidthLastCell(150)
                    .AddCell(WUtil.FormatUtcDateTime(row["Action_ExecutionStarted_Date"] as DateTime?, DateTimeFormat.Default))
                    .AddRow()
                    .AddCell("Application Name")
                    .AddCell(
                        new SecuredLink() { Text = (string)row["Application_Name"], NavigateUrl = ApplicationOverviewPage.BuildUrl((int)row["Application_Id"]), Tasks = new[] { SecuredTasks.Applications_Deployment_View }, ApplicationId = (int)row["Application_Id"] }
                    )
                    .AddRow()
                    .AddCell("Release")
                    .AddCell(
                        new SecuredLink() { Text = (string)row["Release_Number"] + Util.ConcatNE(" (", row["Release_Name"], ")"), NavigateUrl = Pages.Releases.ReleaseOverviewPage.BuildUrl((int)row["Application_Id"], Privobex.BuildMaster.Data.DB.Context.Default.Releases_GetReleaseSlim((int)row["Application_Id"], (string)row["Release_Number"]).Release_Id), Tasks = new[] { SecuredTasks.Applications_View }, ApplicationId = (int)row["Application_Id"] }
                    )
                    .AddRow()
                    .AddCell("Build")
                    .AddCell(
                        new SecuredLink() { Text = (string)row["Build_Number"], NavigateUrl = string.Format("/Applications/{0}/Builds/Build.aspx?releaseNumber={1}&buildNumber={2}", row["Application_Id"], row["Release_Number"], row["Build_Number"]), Tasks = new[] { SecuredTasks.Builds_View }, ApplicationId = (int)row["Application_Id"] }
                    )
                    .AddRow()
                    .AddCell("Execution")
                    .AddCell(
                        new SecuredLink() { Text = row["Execution_Id"].ToString(), NavigateUrl = ExecutionDetailsPage.BuildUrl((int)row["Execution_Id"]), Tasks = new[] { SecuredTasks.Applications_ExecutionLogVisible }, ApplicationId = (int)row["Application_Id"] }
                    )
                    .AddRow()
                    .AddCell("Task Description")
                    .AddCell((string)row["Task_Description"])
                    .AddRow()
                    .AddCell(
                        new HyperLinkButton() { Text = "Mark Complete", NavigateUrl = WUtil.CreateDelegateWithArgs((ProcessRequestDelegate)WUtil.Plans.ProcessManualAction, "executionPlanActionId", row["BuildExecution_PlanAction_Id"].ToString()) }
                    )
                    .ColSpanLastCell(2);

                // Tables are added in the order the stored procedure returns rows.
                this.MainContent.Add(table);
            }

            // Checked after the loop, so the notice appears only when no task tables were added.
            if (dt.Rows.Count == 0)
            {
                // The notice is a plain literal inside a notification InfoBox, shown in place of
                // any task tables.
                this.MainContent.Add(
                    new InfoBox(InfoBox.InfoBoxTypes.Notification) { Controls = { new LiteralControl("There are no manual actions requiring your attention at this time.") } }
                );
            }
        }
    }
}
