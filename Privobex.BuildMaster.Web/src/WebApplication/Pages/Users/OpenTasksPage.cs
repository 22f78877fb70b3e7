/*
 * Renders a page listing the manual actions of in-progress executions that are assigned to the
 * signed-in user, either directly or through a group they belong to, and lets them mark each one
 * complete. CreateChildControls loads every in-progress manual action, keeps the incomplete ones
 * that pass IsManualActionAssignedToUser, and builds one table per action, oldest start date
 * first. Each table's button sends the execution id and action sequence to CompleteManualAction.
 * That method looks the action up again and repeats the assignment check before recording the
 * current user's name against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Builds;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.BuildMaster.Web.WebApplication.Pages.Releases;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using StyledTable = Privobex.Web.Controls.StyledTable;

using InfoBox = Privobex.Web.Controls.InfoBox;
namespace Privobex.BuildMaster.Web.WebApplication.Pages.Users
{
    [PageTitle("My Tasks")]
    [CanonicalUrl("/users/open-tasks")]
    internal sealed class OpenTasksPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<OpenTasksPage>();

        /// <summary>
        /// Resolves the assignee name first as a user and, only when no user has that name, as a
        /// group. The action counts as assigned when the resolved principal is a user equal to the
        /// current user, or when it is a group the current user is a member of.
        /// </summary>
        private static bool IsManualActionAssignedToUser(ManualActionsInProgress_Extended action, IUserDirectoryUser user)
        {
            var latestAssignedTo = (IUserDirectoryPrincipal)WebSecurity.GetUser(action.AssignedTo_Principal_Name) ?? WebSecurity.GetGroup(action.AssignedTo_Principal_Name);
            return (latestAssignedTo as IUserDirectoryUser)?.Equals(WebUserContext.UserInfo) == true || WebUserContext.UserInfo.IsMemberOfGroup((latestAssignedTo as IUserDirectoryGroup)?.Name);
        }

        protected override void CreateChildControls()
        {
            // This container holds every task table and is the UpdateOnClose target of each
            // completion button, so completing a task updates this list.
            var content = new ContentContainer
            {
                IsIdRequired = true
            };
            base.MainContent.Add(
                new BreadcrumbBanner
                {
                    { "System Overview", BuildMasterOverviewPage.BuildUrl() },
                    "My Tasks"
                },
                content
            );

            var currentUser = WebUserContext.UserInfo;
            var context = new Privobex.BuildMaster.Data.DB.Context(false);

            // The procedure is called with both filters null, and all filtering happens in memory.
            // Completed actions and those not assigned to the current user are dropped, and the
            // rest are sorted by start date, oldest first. The result is materialized so that the
            // loop and the empty check below work on the same list.
            List<ManualActionsInProgress_Extended> inProgressTasks = context
                .Executions_GetManualActionsInProgress(null, null)
                .Where(a => !a.ActionComplete_Indicator && IsManualActionAssignedToUser(a, currentUser))
                .OrderBy(a => a.ActionStarted_Date)
                .ToList();

            foreach (var task in inProgressTasks)
            {
                // The directive binds this task's execution id and manual action sequence, which
                // together identify the action when CompleteManualAction runs.
                var completeAction = new ActionButtonLink(
                    ActionHandlerDirective.Create<int, int>(
                        CompleteManualAction, 
                        task.Execution_Id, 
                        task.ManualAction_Sequence
                    ),
                    "Mark Complete"
                )
                {
                    UpdateOnClose = content
                };

                // The Application and Release links are hidden when their id is null. In that case
                // GetValueOrDefault only puts 0 into a URL that is never shown. The Build and
                // Execution links are always visible. Each link carries a secured task and the
                // application id along with its URL.
                content.Controls.Add(
                    new StyledTable(
                        new StyledTableHeaderRow(
                            new StyledTableHeaderCell(
                                task.Task_Name
                            ) { ColumnSpan = 2 }
                        ),
                        new StyledTableRow(
                            new StyledTableCell("Opened On") { Width = Unit.Pixel(150) },
                            new StyledTableCell(WUtil.FormatUtcDateTime(task.ActionStarted_Date))
                        ),
                        new StyledTableRow(
                            "Application",
                            new SecuredLink
                            {
                                Text = task.Application_Name, 
                                NavigateUrl = ApplicationOverviewPage.BuildUrl(task.Application_Id.GetValueOrDefault()),
                                Tasks = new[] { BuildMasterSecuredTask.ApplicationView },
                                ApplicationId = task.Application_Id,
                                Visible = task.Application_Id != null
                            }
                        ),
                        new StyledTableRow(
                            "Release",
                            new SecuredLink
                            {
                                Text = task.Release_Name,
                                NavigateUrl = ReleaseOverviewPage.BuildUrl((ApplicationId)task.Application_Id.GetValueOrDefault(), task.Release_Id.GetValueOrDefault()),
                                Tasks = new[] { BuildMasterSecuredTask.ApplicationView },
                                ApplicationId = task.Application_Id,
                                Visible = task.Release_Id != null
                            }
                        ),
                        new StyledTableRow(
                            "Build",
                            new SecuredLink
                            {
                                Text = task.Build_Number,
                                NavigateUrl = BuildOverviewPage.BuildUrl(task),
                                Tasks = new[] { BuildMasterSecuredTask.ApplicationView },
                                ApplicationId = task.Application_Id
                            }
                        ),
                        new StyledTableRow(
                            "Execution",
                            new SecuredLink
                            {
                                Text = task.Execution_Id.ToString(),
                                NavigateUrl = ExecutionInProgressPage.BuildUrl(task.Execution_Id, null),
                                Tasks = new[] { BuildMasterSecuredTask.ManagePlanExecution },
                                ApplicationId = task.Application_Id
                            }
                        ),
                        new StyledTableRow(
                            "Task Description", 
                            string.IsNullOrWhiteSpace(task.Task_Description) ? (object)new I("not specified") : task.Task_Description
                        ),
                        new StyledTableRow(
                            new StyledTableCell(new ActionButtonContainer(completeAction)) { ColumnSpan = 2 }
                        )
                    )
                );
            }

            // When no task matched, an info box takes the place of the tables.
            if (inProgressTasks.Count == 0)
                content.Controls.Add(
                    new InfoBox(
                        new P("There are no manual actions requiring your attention at this time.")
                    )
                );
        }

        /// <summary>
        /// Runs as a separate Ajax request, so it cannot reuse the list built for the page and
        /// searches the data again.
        /// </summary>
        [AjaxMethod]
        private static void CompleteManualAction(int executionId, int actionSequence)
        {
            // Finds the action by execution id and sequence among all in-progress actions; the
            // completion flag is not checked here.
            var action = DB.Executions_GetManualActionsInProgress(null, null)
                .Where(a => a.Execution_Id == executionId && a.ManualAction_Sequence == actionSequence)
                .FirstOrDefault();

            // Returns without any message when the action can no longer be found or is not
            // assigned to the caller. For example, a group action is skipped once the user is no
            // longer a member of that group.
            if (action == null || !IsManualActionAssignedToUser(action, WebUserContext.UserInfo))
                return;

            // Records the current user's name against this execution and action sequence; the
            // three null arguments are passed as they stand.
            DB.Executions_CreateOrUpdateManualAction(
                executionId,
                WebUserContext.UserInfo.Name,
                null,
                null,
                null,
                actionSequence
            );
        }
    }
}
