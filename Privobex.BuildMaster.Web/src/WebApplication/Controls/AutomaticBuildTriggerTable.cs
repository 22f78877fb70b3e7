/*
 * Builds the administration table of automatic build triggers by merging webhooks and repository
 * monitors into one list, sorted by name without regard to case. Initialize loads both kinds and
 * every monitor state, joins the states to their monitors, and filters the rows by ApplicationId.
 * It then deserializes each stored configuration and sends the row to one of three builders:
 * webhook, schedule or repository monitor. All three builders use FormatAction and FormatScope for
 * the middle columns, and each hides its buttons unless the user holds a required task. The
 * refresh and run buttons pass the monitor's id back through the delegate given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Extensibility.RepositoryMonitors;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.AutomaticBuildTriggers;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.RepositoryMonitors;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Webhooks;
using Privobex.BuildMaster.Webhooks;
using Privobex.Data;
using Privobex.Extensibility.RepositoryMonitors;
using Privobex.Security;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

using StyledTable = Privobex.Web.Controls.StyledTable;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
namespace Privobex.BuildMaster.Web.WebApplication.Controls
{
    public sealed class AutomaticBuildTriggerTable : StyledTable
    {
        /// <summary>
        /// Invoked with a monitor id when a row's refresh or run button is used; the table itself
        /// does not define what that action does.
        /// </summary>
        private readonly Action<int> refreshRepositoryMonitor;

        public AutomaticBuildTriggerTable(Action<int> refreshRepositoryMonitor)
        {
            this.refreshRepositoryMonitor = refreshRepositoryMonitor;
        }

        /// <summary>
        /// When set, only triggers tied to exactly this application are listed, so a monitor scoped
        /// to an application group is left out even if it also carries this application id.
        /// </summary>
        public int? ApplicationId { get; set; }
        /// <summary>
        /// Both the header's Scope cell and FormatScope turn into null when this is set, so the
        /// header and the body rows change together.
        /// </summary>
        public bool HideScope { get; set; }
        /// <summary>
        /// Cast to a YN indicator for both queries, so inactive webhooks and monitors are loaded
        /// only when this is true.
        /// </summary>
        public bool IncludeInactive { get; set; }

        protected override void Initialize()
        {
            var webhooks = DB.Webhooks_GetWebhooks((YNIndicator)this.IncludeInactive);
            var monitors = DB.RepositoryMonitors_GetRepositoryMonitors((YNIndicator)this.IncludeInactive);
            // States are loaded for all monitors at once; the group join below keeps, for each
            // monitor, only the states whose monitor id matches.
            var states = DB.RepositoryMonitors_GetRepositoryMonitorStates();

            // Each tuple has exactly one of hook or monitor set, and Initialize branches on that
            // below. Webhooks carry no states and a null group, so the filter never rejects a
            // webhook because of its group. A monitor with no states gets an empty array from the
            // group join, not null. Example: with ApplicationId 5, a monitor with application 5
            // and group 3 is dropped, while a webhook with application 5 stays.
            var rows = webhooks
                .Select(h => (name: h.Webhook_Name, hook: h, monitor: (RepositoryMonitors_Extended)null, states: (RepositoryMonitorStates[])null, applicationId: h.Application_Id, applicationGroupId: (int?)null))
                .Concat(
                    from m in monitors
                    join s in states on m.RepositoryMonitor_Id equals s.RepositoryMonitor_Id into @as
                    select (name: m.RepositoryMonitor_Name, hook: (Webhooks_Extended)null, monitor: m, states: @as.ToArray(), applicationId: m.Application_Id, applicationGroupId: m.ApplicationGroup_Id)
                )
                .Where(t => this.ApplicationId == null || (t.applicationId == this.ApplicationId && t.applicationGroupId == null))
                .OrderBy(t => t.name, StringComparer.OrdinalIgnoreCase);

            // The Scope header is null under HideScope, matching the null that FormatScope returns
            // in the same case.
            this.Rows.Add(
                new StyledTableHeaderRow
                {
                    "Name",
                    "Trigger",
                    "Action",
                    !this.HideScope ? "Scope" : null,
                    "State",
                    ""
                }
            );

            foreach (var trigger in rows)
            {
                if (trigger.hook != null)
                {
                    Webhook webhook;
                    try
                    {
                        webhook = (Webhook)Persistence.DeserializeFromPersistedObjectXml(trigger.hook.Webhook_Configuration);
                    }
                    catch
                    {
                        // A webhook configuration that fails to deserialize, or that is not a
                        // Webhook (the cast is inside the try), is left out of the table so that
                        // the rest of the page still renders.
                        continue;
                    }

                    this.Rows.Add(FormatWebhookRow(trigger.hook, webhook));
                }
                else
                {
                    object monitor;
                    try
                    {
                        monitor = Persistence.DeserializeFromPersistedObjectXml(trigger.monitor.RepositoryMonitor_Configuration);
                    }
                    catch
                    {
                        // A monitor configuration that fails to deserialize is skipped in the same
                        // way, without adding a row.
                        continue;
                    }

                    // A monitor type without the attribute falls back to a default attribute
                    // instance, whose settings then decide the branch below and the branch wording
                    // in FormatMonitorState.
                    var displayProps = monitor.GetType().GetCustomAttribute<RepositoryMonitorPropertiesAttribute>() ?? new RepositoryMonitorPropertiesAttribute();
                    // A scheduled job (the Scheduled Job resource monitor) watches no repository: it is shown by its schedule.
                    if (displayProps.UseScheduleUI || monitor is not RepositoryMonitor)
                    {
                        this.Rows.Add(this.FormatScheduleRow(trigger.monitor));
                    }
                    else
                    {
                        // The cast holds because the branch above catches every object that is not
                        // a RepositoryMonitor.
                        this.Rows.Add(this.FormatMonitorRow(trigger.monitor, (RepositoryMonitor)monitor, trigger.states, displayProps));
                    }
                }
            }

            base.Initialize();
        }
        /// <summary>
        /// Turns off the writer's formatting only while the table writes itself. The finally block
        /// restores the caller's setting even if writing throws, so later output keeps the caller's
        /// formatting.
        /// </summary>
        public override void WriteHtml(SlimHtmlTextWriter writer)
        {
            var originalFormattingFlag = writer.DisableFormatting;
            try
            {
                writer.DisableFormatting = true;
                base.WriteHtml(writer);
            }
            finally
            {
                writer.DisableFormatting = originalFormattingFlag;
            }
        }

        /// <summary>
        /// Builds a repository monitor row. The name opens the edit page, and the trigger text
        /// opens the monitor's states page. Refresh passes the monitor id to the constructor's
        /// delegate.
        /// </summary>
        private StyledTableRow FormatMonitorRow(RepositoryMonitors_Extended monitorData, RepositoryMonitor repositoryMonitor, IReadOnlyList<RepositoryMonitorStates> states, RepositoryMonitorPropertiesAttribute properties)
        {
            return new StyledTableRow(
                // name
                new SecuredModalHyperLink
                {
                    Href = EditRepositoryMonitorPage.BuildUrl(monitorData.RepositoryMonitor_Id),
                    InnerText = monitorData.RepositoryMonitor_Name,
                    Tasks = new[] { BuildMasterSecuredTask.Repository_ConfigureSettings, BuildMasterSecuredTask.Environments_ManageMonitors },
                    TaskMode = SecuredModalHyperLink.TaskValidationMode.RequireAny,
                    ApplicationId = monitorData.Application_Id,
                    ApplicationGroupId = monitorData.ApplicationGroup_Id
                },

                // trigger
                new StyledTableCell(
                    new ModalHyperLink(new LiteralHtml(repositoryMonitor.GetDescription().ToHtml()))
                    {
                        // The cell shows the description as HTML, while the title attribute holds
                        // the plain-text form, so hovering reveals text that the ellipsis style
                        // below may cut off.
                        Href = Privobex.BuildMaster.Web.WebApplication.Pages.RepositoryMonitors.RepositoryMonitorStatesPage.BuildUrl(monitorData.RepositoryMonitor_Id),
                        Attributes = { ["title"] = repositoryMonitor.GetDescription().ToString() }
                    }
                )
                {
                    // Keeps the description on one line and truncates it at 240 pixels with an
                    // ellipsis.
                    Style = "white-space: nowrap; overflow: hidden; text-overflow: ellipsis; max-width: 240px"
                },

                // action
                FormatAction(monitorData.Active_Indicator, monitorData.Application_Id, monitorData.Plan_Name),

                // scope
                this.FormatScope(monitorData.Application_Id, monitorData.Application_Name, monitorData.ApplicationGroup_Id, monitorData.ApplicationGroup_Name),

                // state
                FormatMonitorState(monitorData, states, properties),

                // icons
                new ActionButtonContainer(
                    new SmallDeleteButton
                    {
                        Href = DeleteRepositoryMonitorPage.BuildUrl(monitorData.RepositoryMonitor_Id)
                    },
                    new ActionHyperLink(
                        ActionHandlerDirective.Create(this.refreshRepositoryMonitor, monitorData.RepositoryMonitor_Id)
                    )
                    {
                        Class = "SmallRefreshButton"
                    }
                )
                {
                    // The buttons show with the global settings task, or with the
                    // monitor-management task checked against this monitor's group and
                    // application.
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Repository_ConfigureSettings)
                        || WebUserContext.CanPerformTask(BuildMasterSecuredTask.Environments_ManageMonitors, monitorData.ApplicationGroup_Id, monitorData.Application_Id)
                }
            );
        }
        /// <summary>
        /// Builds the state cell text from the distinct branch names. With no states the link reads
        /// "No branches recorded". If the monitor type has branches, one branch gives Monitoring
        /// followed by the quoted name, and three branches give "Monitoring 3 branches". Otherwise
        /// the text stays "Monitoring". A "Last checked" line with the last run date follows.
        /// </summary>
        private static StyledTableCell FormatMonitorState(RepositoryMonitors_Extended monitorData, IReadOnlyList<RepositoryMonitorStates> states, RepositoryMonitorPropertiesAttribute properties)
        {
            var link = new ModalHyperLink(Privobex.BuildMaster.Web.WebApplication.Pages.RepositoryMonitors.RepositoryMonitorStatesPage.BuildUrl(monitorData.RepositoryMonitor_Id), "Monitoring");

            // Distinct is needed because a monitor can have several states for the same branch
            // name, and the count must be per branch.
            var branches = states.Select(s => s.Branch_Name).Distinct().ToArray();
            if (branches.Length == 0)
            {
                link.InnerText = "No branches recorded";
            }
            else if (properties.HasBranches)
            {
                if (branches.Length == 1)
                    link.InnerText += AH.ConcatNE(" \"", branches[0], "\"");
                else
                    link.InnerText += string.Format(" {0} branches", branches.Length);
            }

            return new StyledTableCell(
                link,
                new Element("br"),
                AH.ConcatNE("Last checked ", monitorData.LastRun_Date.FormatUtcDateTime(DateTimeFormat.DateAndTime))
            );
        }
        /// <summary>
        /// Builds a row for a schedule-driven monitor. The trigger column shows the schedule
        /// category, and the state column shows the next run computed from the cron expression and
        /// the last recorded run. Where either date yields no text, CoalesceString supplies
        /// "(never)". The button runs the task at once through the same delegate that monitor rows
        /// use for refresh, after a confirmation.
        /// </summary>
        private StyledTableRow FormatScheduleRow(RepositoryMonitors_Extended monitorData)
        {
            // Quartz parses the stored cron text here only so the state cell can ask for the next
            // valid time after now.
            var cron = new Quartz.CronExpression(monitorData.CronExpression_Text);

            return new StyledTableRow(
                // name
                new SecuredModalHyperLink
                {
                    Href = EditRepositoryMonitorPage.BuildUrl(monitorData.RepositoryMonitor_Id),
                    InnerText = monitorData.RepositoryMonitor_Name,
                    Tasks = new[] { BuildMasterSecuredTask.Repository_ConfigureSettings, BuildMasterSecuredTask.Environments_ManageMonitors },
                    TaskMode = SecuredModalHyperLink.TaskValidationMode.RequireAny,
                    ApplicationId = monitorData.Application_Id,
                    ApplicationGroupId = monitorData.ApplicationGroup_Id
                },

                // trigger
                new StyledTableCell(FormatSchedule(monitorData.CronExpression_Text)) { Style = "max-width: 240px" },

                FormatAction(monitorData.Active_Indicator, monitorData.Application_Id, monitorData.Plan_Name),

                // scope
                this.FormatScope(monitorData.Application_Id, monitorData.Application_Name, monitorData.ApplicationGroup_Id, monitorData.ApplicationGroup_Name),

                new StyledTableCell
                {
                    "Next run " + (cron.GetNextValidTimeAfter(DateTimeOffset.UtcNow)?.UtcDateTime).FormatUtcDateTime(DateTimeFormat.Full).CoalesceString("(never)"),
                    new Element("br"),
                    "Last run " + monitorData.LastRun_Date.FormatUtcDateTime(DateTimeFormat.Full).CoalesceString("(never)")
                },

                // icons
                new ActionButtonContainer(
                    new SmallDeleteButton
                    {
                        Href = DeleteRepositoryMonitorPage.BuildUrl(monitorData.RepositoryMonitor_Id)
                    },
                    new ActionHyperLink(
                        ActionHandlerDirective.Create(this.refreshRepositoryMonitor, monitorData.RepositoryMonitor_Id)
                    ) {
                        Class = "SmallRunButton",
                        ConfirmationMessage = "Force this scheduled task to run now?"
                    }
                )
                {
                    // Uses the same visibility rule as monitor rows, with both the group and the
                    // application passed to the scoped check.
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Repository_ConfigureSettings)
                        || WebUserContext.CanPerformTask(BuildMasterSecuredTask.Environments_ManageMonitors, monitorData.ApplicationGroup_Id, monitorData.Application_Id)
                }
            );
        }
        /// <summary>
        /// Builds a webhook row. Webhooks have no application group, so scope and permissions use
        /// only the application id. The state column reads "Not yet triggered" until a last run
        /// date exists. A spacer takes the place of the refresh button, so the delete button lines
        /// up with the other rows.
        /// </summary>
        private StyledTableRow FormatWebhookRow(Webhooks_Extended hookData, Webhook webhook)
        {
            return new StyledTableRow(
                // name
                new SecuredModalHyperLink
                {
                    Href = EditWebhookPage.BuildUrl(hookData.Webhook_Id),
                    InnerText = hookData.Webhook_Name,
                    Tasks = new[] { BuildMasterSecuredTask.Repository_ConfigureSettings, BuildMasterSecuredTask.Environments_ManageMonitors },
                    TaskMode = SecuredModalHyperLink.TaskValidationMode.RequireAny,
                    ApplicationId = hookData.Application_Id
                },

                // trigger
                new StyledTableCell(
                    new Span(new LiteralHtml(webhook.GetDescription().ToHtml()))
                    {
                        // Plain-text title for a description that the ellipsis style may truncate;
                        // unlike monitor rows, this trigger cell is not a link.
                        Attributes = { ["title"] = webhook.GetDescription().ToString() }
                    }
                )
                { Style = "white-space: nowrap; overflow: hidden; text-overflow: ellipsis; max-width: 240px" },

                // action
                FormatAction(hookData.Active_Indicator, hookData.Application_Id, hookData.Plan_Name),

                // scope
                this.FormatScope(hookData.Application_Id, hookData.Application_Name),

                // state
                hookData.LastRun_Date != null ? "Last build triggered " + hookData.LastRun_Date.FormatUtcDateTime(DateTimeFormat.Full) : "Not yet triggered",

                // icons
                new ActionButtonContainer(
                    new SmallDeleteButton
                    {
                        Href = DeleteWebhookPage.BuildUrl(hookData.Webhook_Id)
                    },
                    new Span
                    {
                        Class = "SmallButtonSpacer"
                    }
                )
                {
                    // The scoped check receives only the application id, through the named
                    // argument.
                    Visible = WebUserContext.CanPerformTask(BuildMasterSecuredTask.Repository_ConfigureSettings)
                        || WebUserContext.CanPerformTask(BuildMasterSecuredTask.Environments_ManageMonitors, applicationId: hookData.Application_Id)
                }
            );
        }
        /// <summary>
        /// Example: a cron expression that WUtil categorizes as "Daily" is shown as "Schedule
        /// (Daily)".
        /// </summary>
        private static string FormatSchedule(string cronExpression)
        {
            return "Schedule (" + WUtil.CategorizeCronExpression(cronExpression) + ")";
        }
        /// <summary>
        /// Checks in order: a disabled trigger shows "Nothing (Disabled)" even if a plan is named;
        /// an active trigger with a null or empty plan shows "Create New Build"; otherwise a plan
        /// link appears between "Custom (" and ")".
        /// </summary>
        private static StyledTableCell FormatAction(bool active, int? applicationId, string planName)
        {
            if (!active)
                return new StyledTableCell("Nothing (Disabled)");
            else if (string.IsNullOrEmpty(planName))
                return new StyledTableCell("Create New Build");
            
            return new StyledTableCell("Custom (", new PlanHyperlink(planName, applicationId), ")");
        }
        /// <summary>
        /// Returns null under HideScope so that no scope cell is produced. Webhook rows rely on the
        /// default null group arguments and so show either an application or Global.
        /// </summary>
        private StyledTableCell FormatScope(int? applicationId, string applicationName, int? applicationGroupId = null, string applicationGroupName = null)
        {
            if (this.HideScope)
                return null;
            
            // The application takes precedence: a trigger with both an application and a group is
            // labeled by its application.
            if (applicationId != null)
            {
                return new StyledTableCell("Application: ",
                    new A(Pages.Applications.ApplicationOverviewPage.BuildUrl(applicationId.Value), applicationName)
                );
            }
            else if (applicationGroupId != null)
            {
                return new StyledTableCell("Application Group: ",
                    new A(Pages.AllApplicationsPage.BuildUrl(groupId: applicationGroupId.Value), applicationGroupName)
                );
            }
            else
            {
                return new StyledTableCell("Global");
            }
        }
    }
}
