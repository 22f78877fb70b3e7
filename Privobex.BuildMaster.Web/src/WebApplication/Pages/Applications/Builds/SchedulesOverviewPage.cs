/*
 * Lists one application's legacy automatic build schedules as a table, with one row per schedule
 * holding an edit link, the type, rendered details and a delete action. CreateContentControls
 * loads every schedule, keeps only those for the current application, and places the table between
 * notices and the create buttons. The create buttons, edit links and provider links all name the
 * table as the control to update when their modal closes, and PartialRender renders only that
 * table. GetEditUrl picks the edit page by schedule type. DeleteBuildSchedule serves each row's
 * delete link, checking privileges again before it deletes and redirects. The nested
 * AutomatedBuildDetails control builds detail lines for each type, including a readable recurrence
 * sentence built from the stored day mask, frequencies and minute offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web;
using Privobex.BuildMaster.Web.Controls;
using Privobex.Serialization;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Data;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Providers;
using Privobex.BuildMaster.Web.WebApplication.SimpleHandlers;
using Privobex.Security;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using System.ComponentModel;
using Privobex.Web.PageFree;
using StyledTable = Privobex.BuildMaster.Web.Controls.StyledTable;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    /// <summary>
    /// The attributes set the required task, the canonical route and a title, and
    /// CreateContentControls sets the title again from the application name.
    /// </summary>
    [SecuredTaskRequired(BuildMasterSecuredTask.BuildExecution_ManageReleaseBuilds)]
    [Privobex.BuildMaster.Web.WebApplication.PageFree.ApplicationCanonicalUrl("/schedules")]
    [Privobex.Web.PageFree.PageTitle("Automatic Builds")]
    internal sealed class SchedulesOverviewPage : ApplicationSettingsPageBase
    {
        /// <summary>
        /// Created in CreateContentControls before any modal link that refers to it, so each link
        /// can name it as the control to update on close.
        /// </summary>
        private StyledTable tblSchedules;

        /// <summary>
        /// The URL carries only the application id; the page takes no other arguments.
        /// </summary>
        public static string BuildUrl(int applicationId)
        {
            return BuildBaseUrl<SchedulesOverviewPage>(applicationId);
        }

        /// <summary>
        /// The data argument is ignored and only the table is written, so a partial refresh redraws
        /// the rows but not the notices or buttons.
        /// </summary>
        protected override void PartialRender(HtmlTextWriter writer, string data)
        {
            this.tblSchedules.RenderControl(writer);
        }

        protected override Privobex.BuildMaster.Web.WebApplication.Controls.ApplicationSettingsTabs.SelectedTab Tab
        {
            get { return Privobex.BuildMaster.Web.WebApplication.Controls.ApplicationSettingsTabs.SelectedTab.AutomaticBuilds; }
        }

        protected override void CreateContentControls(ControlCollection container)
        {
            // For example, an application named Web gives the title "Web Legacy Build Triggers".
            this.Title = this.ApplicationName + " Legacy Build Triggers";

            // The header row is added first, so Rows[0] is always the header and a row count of
            // one later means no schedule row was added.
            this.tblSchedules = new StyledTable { ID = "tblSchedules" };
            this.tblSchedules.AddHeaderRow()
                .AddHeaderCell("Name").WidthLastCell(250)
                .AddHeaderCell("Type")
                .AddHeaderCell("Details").WidthLastCell(450)
                .AddHeaderCell(" ").WidthLastCell(75);

            // An SCM trigger starts from a provider picker because the SCM edit page's URL needs a
            // provider id.
            var btnCreateNewScmTriggeredBuild = new OpenModalButtonLink()
            {
                Href = SelectSourceControlProviderPage.BuildUrl(this.ApplicationId),
                InnerText = "Create New SCM Trigger",
                UpdateOnClose = this.tblSchedules,
                ModalWidth = 750,
                ModalHeight = 675
            };

            // Opens the recurring build page with no schedule id, which gives a new schedule;
            // closing the modal refreshes the table.
            var btnCreateNewDependantBuild = new OpenModalButtonLink()
            {
                Href = RecurringBuildPage.BuildUrl(this.ApplicationId),
                InnerText = "Create New Schedule Trigger",
                UpdateOnClose = this.tblSchedules,
                ModalWidth = 750,
                ModalHeight = 675
            };

            // Every schedule is loaded and filtered to this application in the loop below, so rows
            // from other applications are skipped rather than rendered.
            var schedules = new DB.Context(false).BuildSchedules_GetBuildSchedules(null, null);
            foreach (var schedule in schedules)
            {
                // Application_Id is nullable, and a schedule with no application never equals the
                // current id, so it is skipped as well.
                if (schedule.Application_Id != this.ApplicationId)
                    continue;

                // The delegate URL carries the schedule id under the name scheduleId, which is the
                // key DeleteBuildSchedule parses.
                var deleteLink = new SimpleHtml.A
                {
                    InnerText = "delete",
                    Href = WUtil.CreateDelegateWithArgs(new Action<HttpContext>(DeleteBuildSchedule), "scheduleId", schedule.Schedule_Id.ToString())
                };
                // The confirm dialog returns false on cancel, which stops the browser from
                // following the delete link.
                deleteLink.Attributes.Add("onclick", "return confirm('Are you sure you want to delete this build trigger?');");

                // Each row has four cells to match the four header cells. GetEditUrl throws for an
                // unknown type, so one such row stops the whole page from being built.
                this.tblSchedules.AddRow()
                    .AddCell(new ModalHyperLink(GetEditUrl(schedule), schedule.Schedule_Name)
                    {
                        UpdateOnClose = tblSchedules
                    })
                    .AddCell(schedule.Schedule_Type)
                    .AddCell(new AutomatedBuildDetails(schedule) { ParentTable = this.tblSchedules })
                    .AddCell(new ActionButtonContainer(deleteLink));
            }

            // The SCM create button is shown only when the legacy SCM trigger setting is on, while
            // the schedule trigger button is always shown.
            btnCreateNewScmTriggeredBuild.Visible = Privobex.BuildMaster.BuildMasterConfig.Legacy.ScmTriggers;

            // Only the header row exists when no schedule matched, so a single full-width
            // placeholder row is added, spanning as many columns as the header has cells.
            if (this.tblSchedules.Rows.Count == 1)
                this.tblSchedules.AddRow().AddCell("There are no automatic build triggers set up for this application.").ColSpanLastCell(this.tblSchedules.Rows[0].Cells.Count);

            // The deprecation notice is always shown. The warning is shown only when a request for
            // at most one active release returns none. The table and then the buttons follow.
            container.Add(new InfoBox(InfoBoxType.Error, new SimpleHtml.P("As of BuildMaster 6.2,", new SimpleHtml.I("SCM Triggers"), " are deprecated. The functionality has been replaced by ", new SimpleHtml.B(new SimpleHtml.A(ApplicationAutomaticBuildTriggersPage.BuildUrl(this.ApplicationId), "Automatic Build Triggers")), ". "), new SimpleHtml.P("Please see ", new SimpleHtml.A("https://vendor.example/support/kb/1144/legacy-features", "KB#1144 BuildMaster Legacy Features") { Target = "_blank" }, " for more information.")),
                new InfoBox(InfoBoxType.Warning, new SimpleHtml.P("There are no active releases for this application, therefore none of its build triggers will be executed.")) { Visible = !DB.Releases_GetReleasesSlim(this.ApplicationId, ReleaseStatus.Active, 1).Any(), },
                this.tblSchedules,
                new ActionButtonContainer(btnCreateNewScmTriggeredBuild, btnCreateNewDependantBuild));
        }

        /// <summary>
        /// Picks the edit page matching the schedule type; an unrecognised type throws instead of
        /// producing a link.
        /// </summary>
        private static string GetEditUrl(Data.Tables.BuildSchedules_Extended scheduleRow)
        {
            var type = scheduleRow.Schedule_Type;
            // Value throws when the schedule has no application, but rows passed from
            // CreateContentControls have already matched the current application id.
            var appId = scheduleRow.Application_Id.Value;
            var scheduleId = scheduleRow.Schedule_Id;
            // The provider id is nullable and is dereferenced only for SCM triggers, whose edit
            // page needs it.
            var providerId = scheduleRow.SourceControl_Provider_Id;
            // The release filter workflow id is passed to every edit page as the pipeline id.
            var filterWorkflowId = scheduleRow.Releasefilter_Workflow_Id;
            if (type == BuildScheduleTypes.Recurring)
                return RecurringBuildPage.BuildUrl(appId, scheduleId, filterWorkflowId);
            else if (type == BuildScheduleTypes.UrlTriggered)
                return UrlTriggeredBuildPage.BuildUrl(appId, scheduleId, filterWorkflowId);
            else if (type == BuildScheduleTypes.ScmTriggered)
                return ScmTriggeredBuildPage.BuildUrl(appId, providerId.Value, scheduleId, filterWorkflowId);
            else
                throw new InvalidDataException("Invalid schedule type");
        }

        /// <summary>
        /// Reached only through the delegate URL on each row's delete link, so no page lifecycle
        /// runs first.
        /// </summary>
        [Privobex.Web.Handlers.AjaxMethod]
        private static void DeleteBuildSchedule(HttpContext ctx)
        {
            // int.Parse throws on a missing or non-numeric scheduleId, so a malformed delete
            // request fails before any lookup.
            int scheduleId = int.Parse(ctx.Request.QueryString["scheduleId"]);
            // Only the first extended row is used.
            var scheduleToEdit = DB.BuildSchedules_GetBuildSchedule(scheduleId).BuildSchedules_Extended.FirstOrDefault();
            // An unknown id deletes nothing and still falls through to the redirect.
            if (scheduleToEdit != null)
            {
                // The page-level attribute is checked against the current application, but this
                // handler is reached by URL alone, so privileges are checked again against the
                // application that owns the schedule being deleted.
                WebUserContext.ValidatePrivileges(BuildMasterSecuredTask.BuildExecution_ManageReleaseBuilds, applicationId: scheduleToEdit.Application_Id);

                // Runs only after the privilege check against the owning application.
                DB.BuildSchedules_DeleteBuildSchedule(scheduleId);
            }

            var returnUrl = ctx.Request.QueryString["returnUrl"];
            // Only local return URLs are followed; anything else, including a missing value,
            // redirects to the site root.
            if (!WUtil.IsLocalUrl(returnUrl))
                returnUrl = "/";

            ctx.Response.Redirect(returnUrl);
        }

        /// <summary>
        /// A div with the CSS class scheduleDetails whose children are built lazily from one
        /// schedule row, with a different set of lines for each schedule type.
        /// </summary>
        private sealed class AutomatedBuildDetails : WebControl
        {
            public AutomatedBuildDetails(Data.Tables.BuildSchedules_Extended scheduleRow)
                : base(HtmlTextWriterTag.Div)
            {
                // The row is kept for CreateChildControls, which reads it only when the children
                // are needed, such as at render time.
                this.scheduleRow = scheduleRow;
                this.CssClass = "scheduleDetails";
            }

            /// <summary>
            /// Set by the page so that the SCM provider link refreshes the schedules table when its
            /// modal closes; it stays null if nothing sets it.
            /// </summary>
            public StyledTable ParentTable { get; set; }

            private string ScheduleType
            {
                get { return this.scheduleRow.Schedule_Type; }
            }

            /// <summary>
            /// Each schedule type renders its own detail lines; an unknown type throws during
            /// rendering.
            /// </summary>
            protected override void CreateChildControls()
            {
                if (this.ScheduleType == BuildScheduleTypes.ScmTriggered)
                    this.AddScmTriggeredControls();
                else if (this.ScheduleType == BuildScheduleTypes.UrlTriggered)
                    this.AddUrlTriggeredControls();
                else if (this.ScheduleType == BuildScheduleTypes.Recurring)
                    this.AddRecurringControls();
                else
                    throw new InvalidOperationException("Invalid ScheduleType");
            }

            private void AddScmTriggeredControls()
            {
                // A quiet period of zero shows "no quiet period" and any other value shows as
                // minutes, e.g. 10 gives "10 minutes". The provider id must be set, because Value
                // is read. SCM triggers show no importer line.
                this.Controls.Add(
                    new SimpleHtml.Div("SCM Path to Monitor: ", new SimpleHtml.Span(this.scheduleRow.SourceControl_Path_Name)),
                    new SimpleHtml.Div("SCM Provider: ", new SimpleHtml.Span(new ModalHyperLink { InnerText = this.scheduleRow.SourceControl_Provider_Name, Href = EditProviderPage.BuildUrl(this.scheduleRow.SourceControl_Provider_Id.Value), UpdateOnClose = this.ParentTable, ModalWidth = 750, ModalHeight = 675 })),
                    new SimpleHtml.Div("Quiet Period: ", new SimpleHtml.Span(this.scheduleRow.SourceControl_QuietPeriod_Minutes != 0 ? (object)new LiteralHtml(string.Format("{0} minutes", this.scheduleRow.SourceControl_QuietPeriod_Minutes), true) : new SimpleHtml.I("no quiet period"))),
                    new SimpleHtml.Div("Status: ", new SimpleHtml.Span(this.GetStatusBlock())));
            }

            private void AddUrlTriggeredControls()
            {
                this.Controls.Add(
                    new SimpleHtml.Div("Trigger URL: ", new SimpleHtml.Span(Privobex.BuildMaster.Util.CoalesceStr(BuildMasterConfig.System.BaseUrl, "http://" + System.Environment.MachineName), UrlTriggeredBuildHandler.BuildUrl(this.scheduleRow.Schedule_Id))),
                    new SimpleHtml.Div("IP Restriction: ", new SimpleHtml.Span((object)AH.NullIf(this.scheduleRow.Url_AllowedIP_CSV?.ToString()?.Replace(",", ", "), string.Empty) ?? new SimpleHtml.I("(no restriction)"))),
                    new SimpleHtml.Div("Username/Password: ", new SimpleHtml.Span(" ", (object)AH.NullIf(this.scheduleRow.Url_Username_Text, string.Empty) ?? new SimpleHtml.I("none"), " / ", (object)AH.NullIf(this.scheduleRow.Url_Password_Text, string.Empty) ?? new SimpleHtml.I("none"), " ")),
                    new SimpleHtml.Div("Status: ", new SimpleHtml.Span(this.GetStatusBlock())),
                    this.GetImporterDescription());
            }

            private void AddRecurringControls()
            {
                // Recurring schedules show their description, status and importer. An unsupported
                // recurrence type throws while the description is built.
                this.Controls.Add(
                    new SimpleHtml.Div("Description: ", new SimpleHtml.Span(this.GetRecurringDescription())),
                    new SimpleHtml.Div("Status: ", new SimpleHtml.Span(this.GetStatusBlock())),
                    GetImporterDescription());
            }
            /// <summary>
            /// Returns a hidden placeholder when no importer is configured, so callers can always
            /// add the result.
            /// </summary>
            private Control GetImporterDescription()
            {
                // Holds the persisted XML of the configured importer object, or null or empty when
                // no importer is configured.
                var importerData = this.scheduleRow.BuildImporter_Configuration;
                if (string.IsNullOrEmpty(importerData))
                    return new SimpleHtml.Span { Visible = false };

                // The deserialized object is cast to BuildImporterBase, so XML for any other type
                // throws here.
                var importer = (BuildImporterBase)Persistence.DeserializeFromPersistedObjectXml(importerData);
                var templateAttrib = importer.GetType().GetCustomAttribute<BuildImporterTemplateAttribute>();

                // The importer type must carry a DisplayNameAttribute, or this dereferences null.
                return new SimpleHtml.Div("Build Importer: ", new SimpleHtml.Span(importer.GetType().GetCustomAttribute<DisplayNameAttribute>().DisplayName));
            }
            private string GetRecurringDescription()
            {
                // The sentence has three parts: a fixed prefix, a frequency phrase chosen by
                // recurrence type, and a time phrase. For example, Daily with frequency 1, no
                // interval and a start of 540 gives "Builds will be created every day at 9:00 AM"
                // under a US English culture.
                var recurrenceDescription = new StringBuilder();
                recurrenceDescription.Append("Builds will be created ");

                int? dailyIntervalMinutes = this.scheduleRow.DailyInterval_Minutes;
                // Recurring schedules are expected to have a start time; Value throws otherwise.
                int startTimeMinutes = this.scheduleRow.StartTime_Minutes.Value;
                int? endTimeMinutes = this.scheduleRow.EndTime_Minutes;

                // The recurrence type must match one of the three strings exactly, case included;
                // any other value reaches the throw at the end.
                if (this.scheduleRow.Recurrence_Type.Equals("Daily"))
                {
                    // The frequency is stored as text, so a non-numeric value throws here.
                    int dayFrequency = int.Parse(this.scheduleRow.RecurrenceFrequency_Value);
                    // A frequency of 1 gives "every day" and 3 gives "every 3 days".
                    if (dayFrequency == 1)
                        recurrenceDescription.Append("every day");
                    else
                        recurrenceDescription.AppendFormat("every {0} days", dayFrequency);
                }
                else if (this.scheduleRow.Recurrence_Type.Equals("Weekly"))
                {
                    int weekFrequency = int.Parse(this.scheduleRow.RecurrenceFrequency_Value);
                    // With a frequency of one no prefix is added, e.g. "every Monday". A frequency
                    // of 2 gives "every 2 weeks on every Monday".
                    if (weekFrequency != 1)
                        recurrenceDescription.AppendFormat("every {0} weeks on ", weekFrequency);

                    // The days come back in Sunday-first order, which sets the order of the listed
                    // names.
                    var daysOfWeek = GetDaysOfWeekFromMask(this.scheduleRow.RecurrenceWeeklyDay_Mask);
                    // This mask matches Monday through Friday, because position 0 of the mask is
                    // Sunday.
                    if (this.scheduleRow.RecurrenceWeeklyDay_Mask.Equals("NYYYYYN"))
                        recurrenceDescription.Append("every weekday");
                    else if (daysOfWeek.Length == 1)
                        recurrenceDescription.Append("every " + daysOfWeek[0].ToString());
                    else
                    {
                        // Joins the days as a list, e.g. three days give "every Monday, Wednesday,
                        // and Friday" and two give "every Monday and Friday".
                        for (int i = 0; i < daysOfWeek.Length; i++)
                        {
                            if (i == 0)
                                recurrenceDescription.Append("every ");
                            if (i == daysOfWeek.Length - 1)
                                recurrenceDescription.Append("and " + daysOfWeek[i].ToString());
                            else if (daysOfWeek.Length > 2)
                                recurrenceDescription.Append(daysOfWeek[i].ToString() + ", ");
                            else
                                recurrenceDescription.Append(daysOfWeek[i].ToString() + " ");
                        }
                    }
                }
                else if (this.scheduleRow.Recurrence_Type.Equals("Monthly"))
                {
                    // A frequency of 1 gives "every month on " and 2 gives "every 2 months on ".
                    int monthFrequency = int.Parse(this.scheduleRow.RecurrenceFrequency_Value);
                    if (monthFrequency == 1)
                        recurrenceDescription.Append("every month on ");
                    else
                        recurrenceDescription.AppendFormat("every {0} months on ", monthFrequency);

                    // For example, a day value of 3 adds "the 3rd day of the month".
                    byte? monthDay = this.scheduleRow.RecurrenceMonthlyDay_Value;
                    if (monthDay != null)
                        recurrenceDescription.AppendFormat("the {0} day of the month", Ordinal(monthDay.Value));

                    // This phrase is appended on its own, separate from the fixed day and the
                    // relative week phrases.
                    if (this.scheduleRow.RecurrenceMonthlyRelativityDay_Type == "Last")
                        recurrenceDescription.Append("the last day of the month");

                    // ToString on a null value would throw here, so this relies on the relativity
                    // week type always being set; an empty string skips the relative-day phrase.
                    string monthRelativityType = this.scheduleRow.RecurrenceMonthlyRelativityWeek_Type.ToString().ToLower();
                    if (!string.IsNullOrEmpty(monthRelativityType))
                    {
                        // When the week type is set, the weekday byte must be set too, because
                        // Value is read without a check.
                        byte? monthAndDay = this.scheduleRow.RecurrenceMonthlyRelativityWeekDay_Value;
                        // The stored weekday byte is cast straight to DayOfWeek, so 0 means
                        // Sunday.
                        var day = (DayOfWeek)(monthAndDay.Value);
                        // For example, a week type of First and a weekday byte of 1 give "the
                        // first Monday of the month".
                        recurrenceDescription.AppendFormat("the {0} {1} of the month", monthRelativityType, day);
                    }
                }
                else
                    throw new InvalidDataException("Recurrence type is not daily, weekly, or monthly");

                // Without an interval the schedule runs once, at its start time.
                if (dailyIntervalMinutes != null)
                {
                    // Intervals under an hour are shown in minutes and longer ones in whole hours,
                    // dropping the remainder, e.g. 45 gives "45 minutes" and 90 gives "1 hour".
                    int hours = dailyIntervalMinutes.Value / 60;
                    string hourString = hours <= 0
                        ? (((int?)dailyIntervalMinutes).ToString() + " minutes")
                        : hours.ToString() + " hour" + (hours > 1 ? "s" : "");

                    // For example, an interval of 120, a start of 480 and an end of 1020 give ",
                    // once every 2 hours starting at 8:00 AM until 5:00 PM" under a US English
                    // culture.
                    recurrenceDescription.AppendFormat(", once every {0} starting at {1}", hourString, ToTime(startTimeMinutes));

                    if (endTimeMinutes != null)
                        recurrenceDescription.AppendFormat(" until {0}", ToTime(endTimeMinutes.Value));
                }
                else
                    recurrenceDescription.AppendFormat(" at {0}", ToTime(startTimeMinutes));

                return recurrenceDescription.ToString();
            }
            /// <summary>
            /// Numbers ending in 11, 12 or 13 take "th", e.g. 11th, 12th, 113th, while 21 gives
            /// 21st and 22 gives 22nd.
            /// </summary>
            private static string Ordinal(int num)
            {
                // Checking the last two digits first keeps 11 to 13 away from the last-digit cases
                // below.
                int offset = num % 100;
                if (offset >= 11 && offset <= 13)
                    return num.ToString() + "th";

                switch (num % 10)
                {
                    case 1:
                        return num.ToString() + "st";
                    case 2:
                        return num.ToString() + "nd";
                    case 3:
                        return num.ToString() + "rd";
                    default:
                        return num.ToString() + "th";
                }
            }
            /// <summary>
            /// The mask needs at least seven characters, one per day starting with Sunday; a
            /// shorter mask throws.
            /// </summary>
            private static DayOfWeek[] GetDaysOfWeekFromMask(string weeklyDayMask)
            {
                // Only the character 'Y' selects a day, and any other character skips it, e.g.
                // "YNNNNNY" gives Sunday and Saturday. The cast from i works because DayOfWeek
                // counts from Sunday as 0.
                List<DayOfWeek> daysOfWeek = new List<DayOfWeek>();
                for (int i = 0; i < 7; i++)
                {
                    if (weeklyDayMask[i].Equals('Y'))
                        daysOfWeek.Add((DayOfWeek)i);
                }

                return daysOfWeek.ToArray();
            }
            /// <summary>
            /// A fixed date is used only to format the time of day, e.g. 90 minutes shows as 1:30
            /// AM in the current culture.
            /// </summary>
            private static string ToTime(int minutesFromMidnight)
            {
                // Minutes past a full day roll into the next day and still show only the time,
                // e.g. 1500 shows as 1:00 AM.
                DateTime startTime = new DateTime(2000, 1, 1).AddMinutes(minutesFromMidnight);
                return startTime.ToShortTimeString();
            }
            private InfoBlock GetStatusBlock()
            {
                // The active flag picks either a success block or an error block, and the inactive
                // text puts "not" in bold.
                if (this.scheduleRow.Active_Indicator)
                    return new InfoBlock("Active (this automatic build will execute)") { BlockType = InfoBlockType.Success, Solid = false };
                else
                    return new InfoBlock("Inactive (this automatic build will ", new SimpleHtml.B("not"), " execute)") { BlockType = InfoBlockType.Error, Solid = false };
            }

            private Data.Tables.BuildSchedules_Extended scheduleRow;
        }
    }
}
