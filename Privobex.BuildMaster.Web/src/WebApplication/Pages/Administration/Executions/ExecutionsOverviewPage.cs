/*
 * Lists recent executions as a filterable table that any user can open. Four query-string
 * arguments (Count, RunState, Status and Mode) drive BuildTable. BuildTable queries executions,
 * drops rows by mode and by the viewer's permission on each row's application, and turns each
 * remaining execution into a styled row with badges. CreateChildControls builds the four
 * drop-downs, hands them and the table to a SimpleFilter in the head, and repeats them in the
 * banner. PartialRender writes only the table again, using the same arguments.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.DB;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Executions;
using Privobex.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Htm = Privobex.Web.Controls.HtmlBuilder;
using ExecutionStatus = Privobex.BuildMaster.Data.Domains.ExecutionStatus;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Executions
{
    [CanonicalUrl("/executions")]
    [PageTitle("Executions Overview")]

    internal sealed class ExecutionsOverviewPage : BuildMasterSimplePage, IPrivilegesValidator
    {
        /// <summary>
        /// Only Mode can be preset through the URL built here, so Count, RunState and Status take
        /// their defaults.
        /// </summary>
        public static string BuildUrl(string mode = null) => HttpArgumentProvider.BuildUrl<ExecutionsOverviewPage>(Arg("Mode", mode));

        [QueryStringArgument(IsOptional = true)]
        public int Count { get; set; } = 25;
        [QueryStringArgument(IsOptional = true)]
        public string RunState { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Status { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public string Mode { get; set; }


        /// <summary>
        /// No page-level check is made here, because BuildTable narrows visibility for each
        /// execution through CanPerformTask with that row's application id.
        /// </summary>
        public void ValidatePrivileges()
        {
            // all users can view the executions
        }


        private Element BuildTable()
        {
            using (var context = new Context())
            {
                // Count, RunState and Status go to the database call, while the Mode filter and
                // the permission check run in memory afterwards. Any limit that Count applies
                // therefore happens before those filters, and the table can show fewer rows than
                // Count asks for. A null Mode keeps every mode. ToList runs the whole pipeline
                // while the context is still open, and gives a list that can be checked for
                // emptiness below.
                var jobs = context.Executions_GetExecutions(
                    this.Count, 
                    this.RunState, 
                    this.Status
                    ).Where(e => (this.Mode == null || this.Mode == e.ExecutionMode_Code))
                     .Where(
                        e => WebUserContext.CanPerformTask(
                            BuildMasterSecuredTask.Executions_ViewExecutionsForPermissions,
                            applicationId: e.Application_Id
                        )
                    )
                    .Select(
                        e => new StyledTableRow(
                            new A(ExecutionDetailsPage.BuildUrl(e.Execution_Id), GetExecutionModeName(e)),
                            WUtil.FormatUtcDateTime(e.Start_Date),
                            FormatDuration(e.Start_Date, e.End_Date),
                            e.Application_Name ?? "N/A",
                            GetStatusBlock(e),
                            GetRunStateBlock(e),
                            ""
                        )
                    ).ToList();

                // The message row is always added but is visible only when no execution survives
                // the filters, so the header row is shown either way.
                return new StyledTable(
                    new StyledTableHeaderRow("Type", "Start Date", "Duration", "Application", "Status", "Run State", ""),
                    jobs,
                    new StyledTableRow("There are no executions that match the specified criteria.") { Visible = !jobs.Any() }
                    )
                {
                    ID = "jobs-history"
                };
            }
        }
        /// <summary>
        /// A manual execution is named by its own execution type, which costs one extra lookup for
        /// each manual row. Every other mode shows the mode's name.
        /// </summary>
        private string GetExecutionModeName(Executions_Extended e)
        {
            switch (e.ExecutionMode_Code)
            {
                case ExecutionMode.Manual:
                    return DB.Executions_GetManualExecution(e.Execution_Id).ExecutionType_Name;
                default:
                    return ExecutionMode.GetName(e.ExecutionMode_Code);
            }
        }
        /// <summary>
        /// Maps the status code to a badge. Only Error is drawn solid, and any code outside the
        /// three known ones shows "Unknown".
        /// </summary>
        private static InfoBlock GetStatusBlock(Executions_Extended e)
        {
            if (e.ExecutionStatus_Code == ExecutionStatus.Normal)
            {
                return new InfoBlock("Normal") { BlockType = InfoBlockType.Success, Solid = false };
            }
            else if (e.ExecutionStatus_Code == ExecutionStatus.Warning)
            {
                return new InfoBlock("Warning") { BlockType = InfoBlockType.Warning, Solid = false };
            }
            else if (e.ExecutionStatus_Code == ExecutionStatus.Error)
            {
                return new InfoBlock("Error") { BlockType = InfoBlockType.Error, Solid = true };
            }
            else
            {
                return new InfoBlock("Unknown") { BlockType = InfoBlockType.Unknown, Solid = false };
            }
        }
        /// <summary>
        /// Follows the same pattern for the run state. Any code other than Completed, Executing or
        /// Pending goes through InfoBlock.Info.
        /// </summary>
        private static InfoBlock GetRunStateBlock(Executions_Extended e)
        {
            if (e.ExecutionRunState_Code == ExecutionRunState.Completed)
            {
                return new InfoBlock("Completed") { BlockType = InfoBlockType.Success, Solid = false };
            }
            else if (e.ExecutionRunState_Code == ExecutionRunState.Executing)
            {
                return new InfoBlock("Executing"){ BlockType = InfoBlockType.Executing, Solid = false };
            }
            else if (e.ExecutionRunState_Code == ExecutionRunState.Pending)
            {
                return new InfoBlock("Pending") { BlockType = InfoBlockType.Information, Solid = false };
            }
            else
            {
                return InfoBlock.Info("Unknown");
            }
        }
        /// <summary>
        /// Writes only the table, rebuilt from the current query-string arguments, without the
        /// banner or the filters. The data argument is not used.
        /// </summary>
        protected override void PartialRender(Privobex.Web.SlimHtmlTextWriter writer, string data)
        {
            this.BuildTable().WriteHtml(writer);
        }

        protected override void CreateChildControls()
        {
            // The 25 option carries an empty value, which matches the property default of 25. The
            // larger counts are built from their number alone.
            var countSelect = new Select(
                new Option("25", ""), 
                new[] { 100, 250, 500, 1000 }.Select(i => new Option(i.ToString()))
                );

            // Each filter starts with an empty-valued "any" option, followed by every value of its
            // domain labeled by GetName.
            var runStateSelect = new Select(
                new Option("any run state", ""),
                ExecutionRunState.GetValues().Select(v => new Option(ExecutionRunState.GetName(v), v))
                );

            var statusSelect = new Select(
                new Option("any status", ""),
                ExecutionStatus.GetValues().Select(v => new Option(ExecutionStatus.GetName(v), v))
                );

            var modeSelect = new Select(
                new Option("any mode", ""),
                ExecutionMode.GetValues().Select(v => new Option(ExecutionMode.GetName(v), v))
                );

            // The same table instance is given to the SimpleFilter and to the content container,
            // so the filter is tied to the element that is actually shown.
            var table = BuildTable();
            this.HeadContent.Add(
                new SimpleFilter(table)
                {
                    { "Count", countSelect },
                    { "RunState", runStateSelect },
                    { "Status", statusSelect },
                    {"Mode", modeSelect}
                }
                );
            
            // The select controls registered with the head filter are the same instances placed in
            // the banner sections.
            this.MainContent.Add(
                new Banner(
                    new BannerSection(
                        new Breadcrumb
                        {
                            {
                                "Administration", AdministrationOverviewPage.BuildUrl()
                            }
                        },
                        new H1(this.Title)
                        ),
                    new BannerSection("Count:", countSelect),
                    new BannerSection("Run state:", runStateSelect),
                    new BannerSection("Status:", statusSelect),
                    new BannerSection("Mode:", modeSelect)
                ),
                new ContentContainer(table)
            );
        }

        /// <summary>
        /// A missing end date gives "-". Under a minute, the seconds keep two significant digits,
        /// so 45.3 s gives "45s". Under an hour, the minutes are truncated, so 125 s gives "2min
        /// 5s". Longer runs show whole hours and the leftover minutes, so 3725 s gives "1h 2min".
        /// </summary>
        private static string FormatDuration(DateTime start, DateTime? end)
        {
            if (!end.HasValue)
                return "-";
            var duration = end.Value.Subtract(start);
            var totalSeconds = duration.TotalSeconds;

            if (totalSeconds < 60)
                return totalSeconds.ToString("G2") + "s";
            var totalMinutes = duration.TotalMinutes;
            if (totalMinutes < 60)
                return string.Format("{0}min {1}s", (int)totalMinutes, duration.Seconds);
            else
                return string.Format("{0}h {1}min", (int)duration.TotalHours, duration.Minutes);
        }
    }
}
