/*
 * Edits a recurring build schedule. It builds the form controls for how often a build runs (daily,
 * weekly or monthly) and how many times it runs per day. When an existing schedule is edited, it
 * fills those controls from the stored row. On save, it turns the posted values into the arguments
 * for a single create-or-update database call. CreateChildControls creates every control that
 * OnInit and SaveAutomatedBuild read, so OnInit calls EnsureChildControls before loading values.
 * Client-side jQuery shows only the field groups that match the current choices and rebuilds the
 * interval list when its units change, in step with UpdateDailyFrequencyUnits on the server.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.PageFree;
using Privobex.Data;
using Privobex.Documentation;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.PageFree;
using InfoBox = Privobex.Web.Controls.InfoBox;
using TimePicker = Privobex.Web.Controls.TimePicker;
using SimpleHtml = Privobex.Web.Controls.SimpleHtml;


namespace Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds
{
    [ModalPage]
    [ApplicationCanonicalUrl("/builds/recurring-build")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSchedules)]
    [Tag("build-schedules")]
    internal sealed class RecurringBuildPage : AutomatedBuildPageBase
    {
        /// <summary>
        /// Holds the field groups in the order they are added in CreateChildControls: the frequency
        /// selector first, then the daily, weekly, monthly and daily-frequency groups.
        /// ScheduleFields returns a copy of this list as an array.
        /// </summary>
        private List<SlimFormField> formFieldGroups = new List<SlimFormField>();
        private DropDownList ddlFrequency;
        /// <summary>
        /// Rejects a posted frequency that is not one of Daily, Weekly or Monthly.
        /// </summary>
        private StyledCustomValidator vcstFrequencySelectedForRecurrence_ddlFrequency;

        private DropDownList ddlDaily;

        private DropDownList ddlWeekly;
        /// <summary>
        /// Day-name tags picked for a weekly schedule. Its tag values are the current culture's day
        /// names, and the weekly mask is built from and read back against those names.
        /// </summary>
        private TagTextBox txtWeekly_Days;
        /// <summary>
        /// Fails only when Weekly is selected and no day tag is chosen. Other frequencies pass
        /// whatever the tag box holds.
        /// </summary>
        private StyledCustomValidator vcstWeeklyDaysSelectedForRecurrence;

        private DropDownList ddlMonthly;
        /// <summary>
        /// The three monthly radio buttons share one group, so only one can be checked. Loading and
        /// saving both test them in the same order: custom week and day, last day, then a fixed day
        /// number.
        /// </summary>
        private RadioButton chkMonthlyRelativity_Custom;
        private DropDownList ddlMonthlyRelativity_WeekType;
        private DropDownList ddlMonthlyRelativity_Day;
        private RadioButton chkMonthlyRelativity_LastDay;
        private RadioButton chkRecurrence_Day;
        private DropDownList ddlRecurrence_Day;

        private RadioButton chkDailyFrequency_Once;
        private TimePicker txtDailyFrequency_Once;
        private RadioButton chkDailyFrequency_Recur;
        private DropDownList ddlDailyFrequency_Recur_DayInterval;
        private DropDownList ddlDailyFrequency_Recur_DayInterval_Units;
        private TimePicker txtDailyFrequency_Recur_Start;
        private TimePicker txtDailyFrequency_Recur_End;
        /// <summary>
        /// Fails when neither the once-per-day nor the multiple-times-per-day radio is checked.
        /// </summary>
        private StyledCustomValidator vcstDailyFrequency;

        /// <summary>
        /// These four groups are shown or hidden by client script. Their IDs are fixed so their
        /// ClientIDs can be written into that script.
        /// </summary>
        private SlimFormField ctlDailyFieldGroup;
        private SlimFormField ctlWeeklyFieldGroup;
        private SlimFormField ctlMonthlyFieldGroup;
        private SlimFormField ctlDailyFrequencyFieldGroup;

        /// <summary>
        /// Builds the page URL for an application. The schedule id selects an existing schedule to
        /// edit; without it, OnInit loads nothing and the save creates a new schedule. The pipeline
        /// id is also carried in the query string.
        /// </summary>
        public static string BuildUrl(int applicationId, int? scheduleId = null, int? pipelineId = null)
        {
            return ApplicationPageBase.BuildBaseUrl<RecurringBuildPage>(applicationId, Arg("ScheduleId", scheduleId), Arg("PipelineId", pipelineId));
        }

        protected override string ScheduleType => BuildScheduleTypes.Recurring;
        protected override InfoBox GetInfoBox => InfoBox.Info("A recurring build will be created and deployed to its first stage at a specified regular interval daily, weekly, or monthly.");

        protected override SlimFormField[] ScheduleFields => this.formFieldGroups.ToArray();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // A new schedule has no stored values to load, so the controls keep the defaults set
            // in CreateChildControls.
            if (ScheduleId == null)
                return;

            // Forces CreateChildControls to run now, because the fields assigned below are created
            // there and would still be null.
            this.EnsureChildControls();

            var schedule = DB.BuildSchedules_GetBuildSchedule(this.ScheduleId).BuildSchedules_Extended.FirstOrDefault();

            InitializeExisting(schedule);

            this.ddlFrequency.SelectedValue = schedule.Recurrence_Type;

            // Only the branch that matches the stored recurrence type is filled. The other groups
            // keep their defaults and are hidden by the frequency script.
            if (schedule.Recurrence_Type.Equals("Daily"))
            {
                this.ddlDaily.SelectedValue = schedule.RecurrenceFrequency_Value.ToString();
            }
            else if (schedule.Recurrence_Type.Equals("Weekly"))
            {
                this.ddlWeekly.SelectedValue = schedule.RecurrenceFrequency_Value.ToString();
                // The stored mask is read one character per weekday, starting at Sunday as
                // DayOfWeek 0. 'Y' marks a selected day, and its culture day name becomes a tag.
                // For example, "NYNNNYN" selects Monday and Friday in an English culture.
                this.txtWeekly_Days.SelectedTags.AddRange(
                    schedule.RecurrenceWeeklyDay_Mask.ToString()
                        .Select((c, i) => new { Selected = (c == 'Y'), DayName = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName((DayOfWeek)i) })
                        .Where(a => a.Selected)
                        .Select(a => a.DayName)
                );
            }
            else if (schedule.Recurrence_Type.Equals("Monthly"))
            {
                this.ddlMonthly.SelectedValue = schedule.RecurrenceFrequency_Value.ToString();

                // The checks follow the save order. A stored relativity week type means the custom
                // "the First Monday" form. A relativity day type means the last day of the month.
                // Otherwise a day number means a fixed day.
                if (schedule.RecurrenceMonthlyRelativityWeek_Type != null)
                {
                    this.chkMonthlyRelativity_Custom.Checked = true;
                    this.ddlMonthlyRelativity_WeekType.SelectedValue = schedule.RecurrenceMonthlyRelativityWeek_Type;
                    // The weekday is stored as a number 0 to 6, which matches the values given to
                    // ddlMonthlyRelativity_Day in CreateChildControls.
                    this.ddlMonthlyRelativity_Day.SelectedValue = schedule.RecurrenceMonthlyRelativityWeekDay_Value.ToString();
                }
                else if (schedule.RecurrenceMonthlyRelativityDay_Type != null)
                {
                    this.chkMonthlyRelativity_LastDay.Checked = true;
                }
                else if (schedule.RecurrenceMonthlyDay_Value != null)
                {
                    this.chkRecurrence_Day.Checked = true;
                    this.ddlRecurrence_Day.SelectedValue = schedule.RecurrenceMonthlyDay_Value.ToString();
                }
            }

            // A null daily interval marks a once-per-day schedule, so only the start time is
            // loaded. A non-null interval marks a multiple-times-per-day schedule with start and
            // end times.
            if (schedule.DailyInterval_Minutes == null)
            {
                this.chkDailyFrequency_Once.Checked = true;
                this.txtDailyFrequency_Once.TimeFromMidnight = TimeSpan.FromMinutes(schedule.StartTime_Minutes.Value);
            }
            else
            {
                this.chkDailyFrequency_Recur.Checked = true;
                // Splits the stored interval into hours and minutes. For example, 180 gives 3
                // hours and 0 minutes, and 15 gives 0 hours and 15 minutes.
                var dailyInterval = new HoursAndMinutes(schedule.DailyInterval_Minutes.Value);
                // When the interval has at least one whole hour, the hour count is selected and
                // the Hours unit stays as the default.
                if (dailyInterval.Hours > 0)
                {
                    this.ddlDailyFrequency_Recur_DayInterval.SelectedValue = dailyInterval.Hours.ToString();
                }
                else
                {
                    // For an interval shorter than an hour, the unit is switched to Minutes first.
                    // The interval list is then rebuilt to 5 to 55 so that the minute value, such
                    // as "15", exists in it. The default list of 1 to 23 would not contain most
                    // minute values.
                    this.ddlDailyFrequency_Recur_DayInterval_Units.SelectedValue = "Minutes";
                    this.UpdateDailyFrequencyUnits();

                    this.ddlDailyFrequency_Recur_DayInterval.SelectedValue = dailyInterval.Minutes.ToString();
                }

                // Times are stored as minutes after midnight. For example, 90 becomes 01:30.
                this.txtDailyFrequency_Recur_Start.TimeFromMidnight = TimeSpan.FromMinutes(schedule.StartTime_Minutes.Value);
                this.txtDailyFrequency_Recur_End.TimeFromMidnight = TimeSpan.FromMinutes(schedule.EndTime_Minutes.Value);
            }
        }

        /// <summary>
        /// Private struct to help with the conversion of total minutes into the Hours and Minutes.
        /// </summary>
        private struct HoursAndMinutes
        {
            public int Hours{ get; }
            public int Minutes{ get; }

            /// <summary>
            /// Uses integer division and remainder. For example, 150 total minutes gives Hours 2
            /// and Minutes 30.
            /// </summary>
            public HoursAndMinutes(int totalMinutes)
            {
                this.Hours = totalMinutes / 60;
                this.Minutes = totalMinutes % 60;
            }
        }

        /// <summary>
        /// Collects the schedule settings from the controls. Any value that does not apply to the
        /// chosen frequency or daily mode stays null. The method returns null after writing an
        /// error when the daily-frequency input is incomplete or inconsistent. Otherwise it returns
        /// the id from the database call.
        /// </summary>
        protected override int? SaveAutomatedBuild()
        {
            int? startTime_Minutes = null;
            int? endTime_Minutes = null;
            int? dailyInverval_Minutes = null;
            string recurrenceFrequency_Type = this.ddlFrequency.SelectedValue;
            int? recurrenceFrequency_Value = null;
            string recurrenceWeeklyDay_Mask = null;
            string monthlyRelativityDay_Type = null;
            int? recurrenceMonthlyDay_Value = null;
            string recurrenceMonthlyRelativityWeek_Type = null;
            int? monthlyRelativityWeekDay_Value = null;

            if (recurrenceFrequency_Type == "Daily")
            {
                recurrenceFrequency_Value = AH.ParseInt(this.ddlDaily.SelectedValue);
            }
            else if (recurrenceFrequency_Type == "Weekly")
            {
                recurrenceFrequency_Value = AH.ParseInt(this.ddlWeekly.SelectedValue);
                // Builds a seven-character mask in the order of the culture's DayNames, Sunday
                // first. Tags are matched ignoring case. For example, tags Monday and Friday give
                // "NYNNNYN", the same form OnInit reads back.
                recurrenceWeeklyDay_Mask = new string( CultureInfo.CurrentCulture.DateTimeFormat.DayNames
                        .Select(day =>  this.txtWeekly_Days.SelectedTags.Contains(day, StringComparer.OrdinalIgnoreCase) ? 'Y' : 'N' )
                        .ToArray()
                );
            }
            else if (recurrenceFrequency_Type == "Monthly")
            {
                recurrenceFrequency_Value = AH.ParseInt(this.ddlMonthly.SelectedValue);

                // Only the first checked radio contributes values. If none is checked, all monthly
                // position values stay null and only the month interval is saved.
                if (this.chkMonthlyRelativity_Custom.Checked)
                {
                    recurrenceMonthlyRelativityWeek_Type = this.ddlMonthlyRelativity_WeekType.SelectedValue;
                    monthlyRelativityWeekDay_Value = AH.ParseInt(this.ddlMonthlyRelativity_Day.SelectedValue);
                }
                else if (this.chkMonthlyRelativity_LastDay.Checked)
                {
                    // The last-day option is stored as the fixed text "Last" in the relativity day
                    // type. That non-null value is what OnInit tests to re-check this radio.
                    monthlyRelativityDay_Type = "Last";
                }
                else if (this.chkRecurrence_Day.Checked)
                {
                    recurrenceMonthlyDay_Value = AH.ParseInt(this.ddlRecurrence_Day.SelectedValue);
                }
            }

            // Mirrors vcstDailyFrequency on the server, so a save without either daily mode is
            // stopped with a message.
            if (!this.chkDailyFrequency_Once.Checked && !this.chkDailyFrequency_Recur.Checked)
            {
                this.WriteError("Daily Frequency must specify either once or multiple times.");
                return null;
            }
            else if (this.chkDailyFrequency_Once.Checked)
            {
                if (this.txtDailyFrequency_Once.TimeFromMidnight == null)
                {
                    this.WriteError("Daily Frequency start time must be specified.");
                    return null;
                }

                // Converts the picked time to whole minutes after midnight. For example, 14:30
                // becomes 870.
                startTime_Minutes = (int)this.txtDailyFrequency_Once.TimeFromMidnight.Value.TotalMinutes;
            }
            else if (this.chkDailyFrequency_Recur.Checked)
            {
                if (this.txtDailyFrequency_Recur_Start.TimeFromMidnight == null || this.txtDailyFrequency_Recur_End.TimeFromMidnight == null)
                {
                    this.WriteError("Daily Frequency start and end times must be specified.");
                    return null;
                }

                // The interval is always stored in minutes. For example, 3 with Hours gives 180,
                // and 15 with Minutes gives 15.
                dailyInverval_Minutes = (this.ddlDailyFrequency_Recur_DayInterval_Units.SelectedValue != "Hours")
                    ? AH.ParseInt(this.ddlDailyFrequency_Recur_DayInterval.SelectedValue)
                    : AH.ParseInt(this.ddlDailyFrequency_Recur_DayInterval.SelectedValue) * 60;

                startTime_Minutes = (int)this.txtDailyFrequency_Recur_Start.TimeFromMidnight.Value.TotalMinutes;
                endTime_Minutes = (int)this.txtDailyFrequency_Recur_End.TimeFromMidnight.Value.TotalMinutes;

                // Compares minutes after midnight. For example, a start of 540 (09:00) and an end
                // of 480 (08:00) are rejected. An end equal to the start is allowed.
                if (endTime_Minutes < startTime_Minutes && (endTime_Minutes != null && startTime_Minutes != null))
                {
                    this.WriteError("The Daily Frequency End Time cannot be before its start time.");
                    return null;
                }
            }

            // One call both creates and updates: the current ScheduleId is passed through, and the
            // returned id is handed back to the caller. A release pipeline value that parses to 0
            // is sent as null through NullIf.
            int? scheduleId = DB.BuildSchedules_CreateOrUpdateRecurring
            (
                this.ScheduleId,
                this.txtName.Text.Trim(),
                this.ApplicationId,
                startTime_Minutes,
                endTime_Minutes,
                dailyInverval_Minutes,
                recurrenceFrequency_Type,
                recurrenceFrequency_Value,
                recurrenceWeeklyDay_Mask,
                recurrenceMonthlyDay_Value,
                null,
                monthlyRelativityDay_Type,
                recurrenceMonthlyRelativityWeek_Type,
                monthlyRelativityWeekDay_Value,
                this.ddlReleaseFilter.SelectedValue,
                AH.NullIf(AH.ParseInt(this.ddlReleasePipelines.SelectedValue),0),
                this.txtReleaseNumber.Text,
                GetBuildImporterXml(),
                this.chkActive.Checked
            );

            return scheduleId;
        }

        /// <summary>
        /// Builds the frequency selector and the daily, weekly, monthly and daily-frequency groups.
        /// Each group is added to formFieldGroups before base.CreateChildControls is called. The
        /// client scripts are registered here and refer to the controls' ClientIDs.
        /// </summary>
        protected override void CreateChildControls()
        {
            #region Build Frequency 

            this.ddlFrequency = new DropDownList
            {
                ID = "ddlFrequency",
                Items =
                {
                    new ListItem("Daily"),
                    new ListItem("Weekly"),
                    new ListItem("Monthly")
                }
            };

            this.vcstFrequencySelectedForRecurrence_ddlFrequency = new StyledCustomValidator();
            // Checks the posted value against the same three names the list offers.
            this.vcstFrequencySelectedForRecurrence_ddlFrequency.ServerValidate += (s, args) =>
                args.IsValid = ((new[] { "Daily", "Weekly", "Monthly" }).Contains(this.ddlFrequency.SelectedValue));

            // The frequency field also renders the script from GetFrequencyChangeJavaScript, which
            // hides the groups for the frequencies not selected.
            this.formFieldGroups.Add(
                new SlimFormField(
                    label: "Build frequency:",
                    control: new SimpleHtml.Div(this.ddlFrequency, this.vcstFrequencySelectedForRecurrence_ddlFrequency,
                        new RenderJQueryDocReadyDelegator(w => w.Write(this.GetFrequencyChangeJavaScript())))
                )
                {
                    ID = "ctlFrequencyFieldGroup"
                }
            );

            // Daily control group
            this.ddlDaily = new DropDownList { Width = 75 };
            // Offers an interval of every 1 to 31 days. The selected text is parsed back to an
            // integer on save.
            for (int i = 1; i <= 31; i++)
                this.ddlDaily.Items.Add(new ListItem(i.ToString()));

            this.ctlDailyFieldGroup =
                new SlimFormField(
                    label: "Daily build:",
                    controls: new Control[]
                    {
                    new SimpleHtml.Span("Every "),
                    this.ddlDaily,
                    new SimpleHtml.Span(" days"),
                    }
                )
                {
                    ID = "ctlDailyFieldGroup"
                };

            // Weekly-control group
            this.ddlWeekly = new DropDownList { Width = 75 };
            // Weekly interval choices run from 1 to 4 weeks.
            for (int i = 1; i <= 4; i++)
                this.ddlWeekly.Items.Add(new ListItem(i.ToString()));

            // The tag box is seeded with the culture's day names, the same list the weekly mask is
            // built against on save.
            this.txtWeekly_Days = new TagTextBox(CultureInfo.CurrentCulture.DateTimeFormat.DayNames);

            this.vcstWeeklyDaysSelectedForRecurrence = new StyledCustomValidator();
            this.vcstWeeklyDaysSelectedForRecurrence.ServerValidate += (s, args) =>
                args.IsValid = (this.ddlFrequency.SelectedValue != "Weekly" || this.txtWeekly_Days.SelectedTags.Count > 0);

            this.ctlWeeklyFieldGroup =
                new SlimFormField(
                    label: "Weekly build:",
                    control: new SimpleHtml.Div(
                        new SimpleHtml.Span("Every "),
                        this.ddlWeekly,
                        new LiteralControl(" weeks(s) on: <br />"),
                        this.txtWeekly_Days,
                        this.vcstWeeklyDaysSelectedForRecurrence
                    )
                )
                {
                    ID = "ctlWeeklyFieldGroup"
                };

            this.ddlMonthly = new DropDownList { Width = 75 };
            // Monthly interval choices run from 1 to 12 months.
            for (int i = 1; i <= 12; i++)
                this.ddlMonthly.Items.Add(new ListItem(i.ToString()));

            this.chkMonthlyRelativity_Custom = new RadioButton
            {
                Text = "the ",
                GroupName = "MonthlyGroup"
            };

            // The week-type texts are also the stored values, so the text OnInit assigns to
            // SelectedValue must match one of these items.
            this.ddlMonthlyRelativity_WeekType = new DropDownList
            {
                Width = 150,
                Items = {
                new ListItem("First"),
                new ListItem("Second"),
                new ListItem("Third"),
                new ListItem("Fourth"),
                new ListItem("Last"),
            }
            };

            this.ddlMonthlyRelativity_Day = new DropDownList { Width = 125 };
            int dayNumber = 0;
            // Enum.GetValues returns DayOfWeek in numeric order, so the counter equals each day's
            // enum value. Sunday is 0 and Saturday is 6, and that number is what gets saved.
            foreach (DayOfWeek enumValue in Enum.GetValues(typeof(DayOfWeek)))
            {
                this.ddlMonthlyRelativity_Day.Items.Add(new ListItem(Enum.GetName(typeof(DayOfWeek), enumValue), dayNumber.ToString()));
                dayNumber++;
            }

            this.chkMonthlyRelativity_LastDay = new RadioButton { Text = "the last day of the month", GroupName = "MonthlyGroup" };

            this.chkRecurrence_Day = new RadioButton { Text = "day ", GroupName = "MonthlyGroup" };
            this.ddlRecurrence_Day = new DropDownList { Width = 75 };
            for (int i = 1; i <= 31; i++)
                this.ddlRecurrence_Day.Items.Add(new ListItem(i.ToString()));

            this.ctlMonthlyFieldGroup =
                new SlimFormField(
                    label: "Monthly build:",
                    control: new SimpleHtml.Div(
                        new LiteralControl("Every "),
                        this.ddlMonthly,
                        new LiteralControl(" month(s) on <br />"),
                        this.chkMonthlyRelativity_Custom,
                        this.ddlMonthlyRelativity_WeekType,
                        this.ddlMonthlyRelativity_Day,
                        new LiteralControl("<br />"),
                        this.chkMonthlyRelativity_LastDay,
                        new LiteralControl("<br />"),
                        this.chkRecurrence_Day,
                        this.ddlRecurrence_Day
                    )
                )
                {
                    ID = "ctlMonthlyFieldGroup"
                };

            // Both daily-mode radios share a group name, so only one can be checked. Their fixed
            // IDs give stable ClientIDs for the show/hide script.
            this.chkDailyFrequency_Once = new RadioButton { Text = "Occurs once per day", GroupName = "chkDailyFrequency", ID = "chkDailyFrequency_Once" };
            this.txtDailyFrequency_Once = new TimePicker();


            this.chkDailyFrequency_Recur = new RadioButton { Text = "Occurs multiple times per day", GroupName = "chkDailyFrequency", ID = "chkDailyFrequency_Recur" };
            this.ddlDailyFrequency_Recur_DayInterval = new DropDownList
            {
                Width = 75,
                ID = "ddlDailyFrequency_Recur_DayInterval"
            };

            // The server-side default list is the Hours range of 1 to 23, which matches the unit
            // selected by default below.
            for (int i = 1; i <= 23; i++)
                this.ddlDailyFrequency_Recur_DayInterval.Items.Add(new ListItem(i.ToString()));

            this.ddlDailyFrequency_Recur_DayInterval_Units = new DropDownList
            {
                Width = 100,
                Items = {
                new ListItem("Hours") { Selected = true },
                new ListItem("Minutes"),
                },
                ID = "ddlDailyFrequency_Recur_DayInterval_Units"
            };

            this.txtDailyFrequency_Recur_Start = new TimePicker();
            this.txtDailyFrequency_Recur_End = new TimePicker();

            this.vcstDailyFrequency = new StyledCustomValidator();
            this.vcstDailyFrequency.ServerValidate += (s, args) =>
                args.IsValid = (this.chkDailyFrequency_Once.Checked || this.chkDailyFrequency_Recur.Checked);

            // Shown only while the once-per-day radio is checked, by the first head script below.
            var ctlOncePerDayAt = new SimpleHtml.Div
            {
                ID = "ctlOncePerDayAt",
                Controls =
                {
                    new LiteralControl("at "),
                    this.txtDailyFrequency_Once
                },
                Style = "margin-left: 20px; margin-top: 5px;"
            };

            // Shown only while the multiple-times radio is checked. It holds the interval and the
            // start and end time pickers.
            var ctlMultipleTimesPerDayAt = new SimpleHtml.Div
            {
                ID = "ctlMultipleTimesPerDayAt",
                Controls =
                {
                    new SimpleHtml.Div
                    {
                        Controls =
                        {
                            new LiteralControl("every "),
                            this.ddlDailyFrequency_Recur_DayInterval,
                            this.ddlDailyFrequency_Recur_DayInterval_Units,
                        },
                        Style = "margin-top: 5px; margin-bottom: 2px;"
                    },
                    new SimpleHtml.Div
                    {
                        Controls =
                        {
                            new LiteralControl("between "),
                            this.txtDailyFrequency_Recur_Start,
                            new LiteralControl(" and "),
                            this.txtDailyFrequency_Recur_End,
                        }
                    }
                },
                Style = "margin-left: 20px;"
            };

            this.ctlDailyFrequencyFieldGroup =
                new SlimFormField(
                    label: "Daily frequency:",
                    control: new SimpleHtml.Div(
                        this.chkDailyFrequency_Once,
                        ctlOncePerDayAt,
                        new LiteralControl("<br />"),
                        this.chkDailyFrequency_Recur,
                        ctlMultipleTimesPerDayAt,
                        this.vcstDailyFrequency
                    )
                )
                {
                    ID = "ctlDailyFrequencyFieldGroup"
                };

            this.formFieldGroups.Add(this.ctlDailyFieldGroup);
            this.formFieldGroups.Add(this.ctlWeeklyFieldGroup);
            this.formFieldGroups.Add(this.ctlMonthlyFieldGroup);
            this.formFieldGroups.Add(this.ctlDailyFrequencyFieldGroup);

            // Registers two client scripts. The first shows each daily mode's panel only while its
            // radio is checked and runs once on load, so the stored choice is reflected at first
            // render. The second rebuilds the interval options whenever the units list changes.
            this.HeadContent.Add(
                new RenderJQueryDocReadyDelegator
                (
                    w =>
                    {
                        w.WriteLine("var changeFunc = function() {");
                        w.WriteLine("  if($('#{0}').is(':checked')) $('#{1}').show(); else $('#{1}').hide();", this.chkDailyFrequency_Once.ClientID, ctlOncePerDayAt.ClientID);
                        w.WriteLine("  if($('#{0}').is(':checked')) $('#{1}').show(); else $('#{1}').hide();", this.chkDailyFrequency_Recur.ClientID, ctlMultipleTimesPerDayAt.ClientID);
                        w.WriteLine("};");
                        w.WriteLine("$('#{0}').change(changeFunc);", this.chkDailyFrequency_Once.ClientID);
                        w.WriteLine("$('#{0}').change(changeFunc);", this.chkDailyFrequency_Recur.ClientID);
                        w.WriteLine("changeFunc();");
                    }
                ),
                new RenderJQueryDocReadyDelegator
                (
                    w =>
                    {
                        // The doubled brace is needed because this call formats its arguments into
                        // the text. The following lines without arguments write single braces as
                        // they are.
                        w.WriteLine("$('#{0}').change(function() {{", this.ddlDailyFrequency_Recur_DayInterval_Units.ClientID);
                        w.WriteLine("  $('#{0}').html('');", this.ddlDailyFrequency_Recur_DayInterval.ClientID);
                        w.WriteLine("  if($(this).val() == 'Hours') {");
                        // Rebuilds the list to match UpdateDailyFrequencyUnits on the server: 1 to
                        // 23 for hours, and 5 to 55 in steps of five for minutes.
                        w.WriteLine("    for(var i=1;i<24;i++)");
                        w.WriteLine("      $('#{0}').append('<option value=\"'+i+'\">'+i+'</option>');", this.ddlDailyFrequency_Recur_DayInterval.ClientID);
                        w.WriteLine("  } else {");
                        w.WriteLine("    for(var i=5;i<60;i+=5)");
                        w.WriteLine("      $('#{0}').append('<option value=\"'+i+'\">'+i+'</option>');", this.ddlDailyFrequency_Recur_DayInterval.ClientID);
                        w.WriteLine("  }");
                        w.WriteLine("});");
                    }
                )
            );
            #endregion

            // Runs after every field group has been added to formFieldGroups. The pipeline handler
            // below is attached only after this call returns.
            base.CreateChildControls();

            this.ddlReleasePipelines.SelectedIndexChanged += (s, e) =>
            {
                // Changing the release pipeline reloads the page with the new pipeline id, keeping
                // the application and any schedule being edited.
                var redirectUrl = RecurringBuildPage.BuildUrl(this.ApplicationId, this.ScheduleId, AH.ParseInt(this.ddlReleasePipelines.SelectedValue));
                this.Response.Redirect(redirectUrl);
            };
        }

        /// <summary>
        /// Returns script that hides all three frequency groups, shows only the one named by the
        /// frequency list's value, and rebinds this on every change. It runs once immediately so
        /// the initial page shows one group. It uses ClientIDs, so it is only valid after the
        /// controls exist.
        /// </summary>
        private string GetFrequencyChangeJavaScript()
        {
            return  @"var freqChange = function(){
                        $('#" + this.ctlDailyFieldGroup.ClientID + @"').hide();
                        $('#" + this.ctlWeeklyFieldGroup.ClientID + @"').hide();
                        $('#" + this.ctlMonthlyFieldGroup.ClientID + @"').hide();
            
                        switch($('#" + this.ddlFrequency.ClientID + @"').val())
                        {
                            case 'Daily':
                                $('#" + this.ctlDailyFieldGroup.ClientID + @"').show();
                                break;
                            case 'Weekly':
                                $('#" + this.ctlWeeklyFieldGroup.ClientID + @"').show();
                                break;
                            case 'Monthly':
                                $('#" + this.ctlMonthlyFieldGroup.ClientID + @"').show();
                                break;
                        }
                    };
                    $('#" + this.ddlFrequency.ClientID + @"').change(freqChange);
                    freqChange();";
        }

        /// <summary>
        /// Replaces the interval options to suit the selected unit. Hours gives 1 to 23. Minutes
        /// gives 5, 10 and so on up to 55, which is eleven steps of five. OnInit relies on this
        /// before selecting a minute value.
        /// </summary>
        private void UpdateDailyFrequencyUnits()
        {
            this.ddlDailyFrequency_Recur_DayInterval.Items.Clear();

            // Hours
            if (this.ddlDailyFrequency_Recur_DayInterval_Units.SelectedValue == "Hours")
            {
                for (int i = 1; i <= 23; i++)
                    this.ddlDailyFrequency_Recur_DayInterval.Items.Add(i.ToString());
            }
            // Minutes
            else
            {
                for (int i = 1; i <= 11; i++)
                    this.ddlDailyFrequency_Recur_DayInterval.Items.Add((i * 5).ToString());
            }
        }
    }
}
