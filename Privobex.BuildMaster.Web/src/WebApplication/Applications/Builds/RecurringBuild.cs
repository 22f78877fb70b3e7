/*
 * Edits a recurring build schedule that repeats daily, weekly or monthly, at one time of day or at
 * an interval within a window. CreateChildControls builds the input controls and collects them
 * into form field groups, which ScheduleFields returns. It also emits jQuery that shows only the
 * group matching the chosen frequency and rebuilds the interval list when its units change. When
 * ScheduleId is set, the Init handler loads the stored row into the controls. SaveAutomatedBuild
 * reads the controls back, checks the daily times and calls the create-or-update stored procedure.
 * Render registers every interval value the browser may post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Web.Controls;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Util;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Serialization;
using Privobex.Web.Controls;
using Privobex.BuildMaster.Extensibility.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.IO;
using TimePicker = Privobex.Web.Controls.TimePicker;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    /// <summary>
    /// For configuring a build schedule that recurrs (e.g. every other day at 15:00)
    /// </summary>
    [Tag("build-schedules")]
    public sealed class RecurringBuild : AutomatedBuildPageBase
    {
        /// <summary>
        /// Holds Daily, Weekly or Monthly. Its value picks which recurrence controls
        /// SaveAutomatedBuild reads and which field group the client script shows.
        /// </summary>
        DropDownList ddlFrequency;
        StyledCustomValidator vcstFrequencySelectedForRecurrence_ddlFrequency;

        DropDownList ddlDaily;

        DropDownList ddlWeekly;
        /// <summary>
        /// Seven items in DayOfWeek order, Sunday first. Item i maps to character i of the stored
        /// weekly day mask.
        /// </summary>
        CheckBoxList chklWeekly_Days;
        StyledCustomValidator vcstWeeklyDaysSelectedForRecurrence;

        DropDownList ddlMonthly;
        /// <summary>
        /// These three radio buttons share the group name "MonthlyGroup", so at most one is
        /// checked. They choose between a relative weekday, the last day of the month and a fixed
        /// day number.
        /// </summary>
        RadioButton chkMonthlyRelativity_Custom;
        DropDownList ddlMonthlyRelativity_WeekType, ddlMonthlyRelativity_Day;
        RadioButton chkMonthlyRelativity_LastDay;
        RadioButton chkRecurrence_Day;
        DropDownList ddlRecurrence_Day;

        RadioButton chkDailyFrequency_Once;
        TimePicker txtDailyFrequency_Once;
        RadioButton chkDailyFrequency_Recur;
        /// <summary>
        /// The interval list holds 1 to 23 when the units are Hours, or 5 to 55 in steps of 5 when
        /// they are Minutes. UpdateDailyFrequencyUnits and the client script both keep this rule.
        /// </summary>
        DropDownList ddlDailyFrequency_Recur_DayInterval, ddlDailyFrequency_Recur_DayInterval_Units;
        TimePicker txtDailyFrequency_Recur_Start, txtDailyFrequency_Recur_End;
        StyledCustomValidator vcstDailyFrequency;

        FormFieldGroup ctlDailyFieldGroup;
        FormFieldGroup ctlWeeklyFieldGroup;
        FormFieldGroup ctlMonthlyFieldGroup;
        FormFieldGroup ctlDailyFrequencyFieldGroup;

        /// <summary>
        /// Filled in CreateChildControls in this order: frequency, daily, weekly, monthly, daily
        /// frequency. ScheduleFields exposes it.
        /// </summary>
        List<FormFieldGroup> formFieldGroups = new List<FormFieldGroup>();

        public RecurringBuild()
        {
            this.Title = "";

            // Restores an existing schedule into the controls. It does nothing for a new schedule,
            // where ScheduleId is null.
            this.Init += (s, e) => 
            {
                if (ScheduleId == null)
                    return;

                // The controls are created in CreateChildControls, so they must exist before any
                // selected value or checked state below is assigned.
                this.EnsureChildControls();

                var dr = StoredProcs.BuildSchedules_GetBuildSchedule(this.ScheduleId).ExecuteDataRow();

                this.InitializeExisting(dr);

                this.ddlFrequency.SelectedValue = (string)dr["Recurrence_Type"];
                if (dr["Recurrence_Type"].Equals("Daily"))
                {
                    this.ddlDaily.SelectedValue = dr["RecurrenceFrequency_Value"].ToString();
                }
                else if (dr["Recurrence_Type"].Equals("Weekly"))
                {
                    this.ddlWeekly.SelectedValue = dr["RecurrenceFrequency_Value"].ToString();
                    // The mask is a string of Y/N characters, one per day, starting on Sunday. For
                    // example, "NYNYNYN" selects Monday, Wednesday and Friday. Exactly seven
                    // characters are read.
                    var days = dr["RecurrenceWeeklyDay_Mask"].ToString().ToCharArray();
                    for (int i = 0; i < 7; i++)
                        this.chklWeekly_Days.Items[i].Selected = days[i] == 'Y';
                }
                else if (dr["Recurrence_Type"].Equals("Monthly"))
                {
                    this.ddlMonthly.SelectedValue = dr["RecurrenceFrequency_Value"].ToString();
                    // Only one monthly option is restored, tested in this order: relative week
                    // type, then relative day type, then fixed day number. If all three columns
                    // are null, no monthly radio button is checked.
                    if (!(dr["RecurrenceMonthlyRelativityWeek_Type"].Equals(DBNull.Value)))
                    {
                        this.chkMonthlyRelativity_Custom.Checked = true;
                        this.ddlMonthlyRelativity_WeekType.SelectedValue = (string)dr["RecurrenceMonthlyRelativityWeek_Type"];
                        this.ddlMonthlyRelativity_Day.SelectedValue = dr["RecurrenceMonthlyRelativityWeekDay_Value"].ToString();
                    }
                    else if (!(dr["RecurrenceMonthlyRelativityDay_Type"].Equals(DBNull.Value)))
                    {
                        this.chkMonthlyRelativity_LastDay.Checked = true;
                    }
                    else if (!(dr["RecurrenceMonthlyDay_Value"].Equals(DBNull.Value)))
                    {
                        this.chkRecurrence_Day.Checked = true;
                        this.ddlRecurrence_Day.SelectedValue = dr["RecurrenceMonthlyDay_Value"].ToString();
                    }
                }

                // A null interval means the build runs once per day, so only the start time is
                // used.
                if (dr["DailyInterval_Minutes"].Equals(DBNull.Value))
                {
                    this.chkDailyFrequency_Once.Checked = true;
                    this.txtDailyFrequency_Once.TimeFromMidnight = TimeSpan.FromMinutes(Convert.ToInt32(dr["StartTime_Minutes"]));
                }
                else
                {
                    this.chkDailyFrequency_Recur.Checked = true;
                    int h, m;
                    // The stored interval in minutes is split to pick the units. For example, 180
                    // gives h=3, so "3" hours is selected. 30 gives h=0, m=30, so the units switch
                    // to Minutes and "30" is selected. In the hours branch any remainder in m is
                    // not used.
                    SplitMinutes(Convert.ToInt32(dr["DailyInterval_Minutes"]), out h, out m);
                    if (h > 0)
                    {
                        this.ddlDailyFrequency_Recur_DayInterval.SelectedValue = h.ToString();
                    }
                    else
                    {
                        this.ddlDailyFrequency_Recur_DayInterval_Units.SelectedValue = "Minutes";
                        // The list still holds the hour values 1 to 23 at this point. It is
                        // refilled with the minute values first, so that a value such as "30"
                        // exists when it is selected.
                        UpdateDailyFrequencyUnits();
                        this.ddlDailyFrequency_Recur_DayInterval.SelectedValue = m.ToString();
                    }

                    this.txtDailyFrequency_Recur_Start.TimeFromMidnight = TimeSpan.FromMinutes(Convert.ToInt32(dr["StartTime_Minutes"]));
                    this.txtDailyFrequency_Recur_End.TimeFromMidnight = TimeSpan.FromMinutes(Convert.ToInt32(dr["EndTime_Minutes"]));
                }
            };
        }

        /// <summary>
        /// Builds the schedule from the posted controls. It writes an error and returns null if the
        /// daily frequency is incomplete; otherwise it returns the stored procedure's result.
        /// Values that do not apply to the chosen recurrence stay null and are passed to the
        /// procedure as null.
        /// </summary>
        protected override int? SaveAutomatedBuild()
        {
            int? dailyFrequency_Start_Minutes = null,
                dailyFrequency_End_Minutes = null,
                dailyFrequency_Recur_Interval_Minutes = null,
                recurrence_Value = null,
                recurrence_MonthlyDay_Value = null,
                recurrence_MonthlyRelativity_WeekDay_Value = null;

            string recurrence_WeeklyDay_Mask = null;

            string recurrence_Type = this.ddlFrequency.SelectedValue;

            string recurrence_Type_MonthlyRelativity_Week_Type = null, recurrence_Type_MonthlyRelativity_Day_Type = null;

            // A frequency value outside the three cases leaves recurrence_Value and every
            // type-specific value null. The frequency validator built in CreateChildControls
            // checks for that case.
            switch (recurrence_Type)
            {
                case "Daily":
                    recurrence_Value = this.ddlDaily.SelectedValue.ParseN();

                    break;
                case "Weekly":
                    recurrence_Value = this.ddlWeekly.SelectedValue.ParseN();

                    // One Y/N entry per checkbox item. Joining with a null separator concatenates
                    // them, so Sunday and Saturday checked gives "YNNNNNY", the format the Init
                    // handler reads back.
                    string[] recurrence_WeeklyDay_MaskAry = new string[7];
                    for (int i = 0; i < this.chklWeekly_Days.Items.Count; i++)
                        recurrence_WeeklyDay_MaskAry[i] = this.chklWeekly_Days.Items[i].Selected ? "Y" : "N";

                    recurrence_WeeklyDay_Mask = String.Join(null, recurrence_WeeklyDay_MaskAry);

                    break;
                case "Monthly":
                    recurrence_Value = this.ddlMonthly.SelectedValue.ParseN();

                    // Same precedence as the load path. If no radio button is checked, all
                    // monthly-specific values stay null.
                    if (this.chkMonthlyRelativity_Custom.Checked)
                    {
                        recurrence_Type_MonthlyRelativity_Week_Type = this.ddlMonthlyRelativity_WeekType.SelectedValue;
                        recurrence_MonthlyRelativity_WeekDay_Value = this.ddlMonthlyRelativity_Day.SelectedValue.ParseN();
                    }
                    else if (this.chkMonthlyRelativity_LastDay.Checked)
                    {
                        // Only "Last" is ever written for the relative day type, matching the
                        // single "last day of the month" option.
                        recurrence_Type_MonthlyRelativity_Day_Type = "Last";
                    }
                    else if (this.chkRecurrence_Day.Checked)
                    {
                        recurrence_MonthlyDay_Value = this.ddlRecurrence_Day.SelectedValue.ParseN();
                    }

                    break;
            }

            // The two radio buttons share a group, so at most one is checked. This catches the
            // case where neither is.
            if (!this.chkDailyFrequency_Once.Checked && !this.chkDailyFrequency_Recur.Checked)
            {
                this.WriteError("Daily Frequency must specify either once or multiple times.");
                return null;
            }

            if (this.chkDailyFrequency_Once.Checked)
            {
                if (this.txtDailyFrequency_Once.TimeFromMidnight == null)
                {
                    this.WriteError("Daily Frequency start time must be specified.");
                    return null;
                }

                // Whole minutes since midnight, with any seconds truncated. For example, 15:00
                // gives 900.
                dailyFrequency_Start_Minutes = (int)this.txtDailyFrequency_Once.TimeFromMidnight.Value.TotalMinutes;
            }
            else if (this.chkDailyFrequency_Recur.Checked)
            {
                if (this.txtDailyFrequency_Recur_Start.TimeFromMidnight == null || this.txtDailyFrequency_Recur_End.TimeFromMidnight == null)
                {
                    this.WriteError("Daily Frequency start and end times must be specified.");
                    return null;
                }

                // The client script may have rebuilt the interval list, so the server list is
                // rebuilt for the posted units and the posted interval is selected again.
                UpdateDailyFrequencyUnits();
                // Rebuilding the list clears the selection, so the interval is read again from the
                // raw posted form value for the dropdown's UniqueID.
                this.ddlDailyFrequency_Recur_DayInterval.SelectedValue = this.Request.Form[this.ddlDailyFrequency_Recur_DayInterval.UniqueID];

                // Hours are converted to minutes and Minutes are taken as they are. For example,
                // "3" with Hours gives 180, and "15" with Minutes gives 15.
                dailyFrequency_Recur_Interval_Minutes = (this.ddlDailyFrequency_Recur_DayInterval_Units.SelectedValue == "Hours") ? (this.ddlDailyFrequency_Recur_DayInterval.SelectedValue.ParseN() * 60) : this.ddlDailyFrequency_Recur_DayInterval.SelectedValue.ParseN();
                dailyFrequency_Start_Minutes = (int)this.txtDailyFrequency_Recur_Start.TimeFromMidnight.Value.TotalMinutes;
                dailyFrequency_End_Minutes = (int)this.txtDailyFrequency_Recur_End.TimeFromMidnight.Value.TotalMinutes;

                // An end time equal to the start time is accepted. Only an end strictly before the
                // start is rejected, for example start 900 and end 840.
                if (dailyFrequency_End_Minutes < dailyFrequency_Start_Minutes)
                {
                    this.WriteError("The Daily Frequency End Time cannot be before its start time.");
                    return null;
                }
            }

            // The arguments are positional, so their order must match the stored procedure's
            // parameter order. The name is trimmed, and the active flag is stored as "Y" or "N".
            return StoredProcs.BuildSchedules_CreateOrUpdateRecurring(
                this.ScheduleId,
                this.txtName.Text.Trim(),
                this.ApplicationId,
                dailyFrequency_Start_Minutes,
                dailyFrequency_End_Minutes,
                dailyFrequency_Recur_Interval_Minutes,
                recurrence_Type,
                recurrence_Value,
                recurrence_WeeklyDay_Mask,
                recurrence_MonthlyDay_Value,
                null,
                recurrence_Type_MonthlyRelativity_Day_Type,
                recurrence_Type_MonthlyRelativity_Week_Type,
                recurrence_MonthlyRelativity_WeekDay_Value,
                this.ddlReleaseFilter.SelectedValue,
                ddlReleaseWorkflows.SelectedValue.ParseN(),
                this.chkActive.Checked ? "Y" : "N"
            ).Execute();
        }

        protected override string ScheduleType
        {
            // Identifies this page's schedules as the recurring type.
            get { return BuildScheduleTypes.Recurring; }
        }

        protected override string ScheduleTypeDescription
        {
            get { return "A recurring build will execute at a specified regular interval daily, weekly, or monthly."; }
        }

        /// <summary>
        /// Returns a new array of the groups in formFieldGroups. It is empty until
        /// CreateChildControls has run.
        /// </summary>
        protected override Web.Controls.FormFieldGroup[] ScheduleFields
        {
            get { return this.formFieldGroups.ToArray(); }
        }

        protected override void CreateChildControls()
        {
            // The three frequency values match the switch in SaveAutomatedBuild and the cases in
            // the client script.
            this.ddlFrequency = new DropDownList()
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
            // Valid only when the selected frequency is one of the three known values.
            this.vcstFrequencySelectedForRecurrence_ddlFrequency.ServerValidate += (s, args) => args.IsValid = new string[] { "Daily", "Weekly", "Monthly" }.Contains(ddlFrequency.SelectedValue);
            this.formFieldGroups.Add(
                new FormFieldGroup(
                    "Build Frequency",
                    "Specify whether builds should occur daily, weekly, or monthly.",
                    false,
                    new StandardFormField(
                        "Occurs:",
                        this.ddlFrequency,
                        vcstFrequencySelectedForRecurrence_ddlFrequency,
                        new RenderJQueryDocReadyDelegator(w => 
                        {
                            // Writes the show/hide script for the frequency dropdown, wrapped to
                            // run when the document is ready.
                            w.Write(this.GetFrequencyChangeJavaScript());
                        })
                    )
                ) 
                {
                    ID = "ctlFrequencyFieldGroup"
                }
            );

            this.ddlDaily = new DropDownList();
            // Daily recurrence every 1 to 31 days. The selected text is saved as recurrence_Value.
            for (int i = 1; i <= 31; i++)
                this.ddlDaily.Items.Add(new ListItem(i.ToString()));

            this.ctlDailyFieldGroup = new FormFieldGroup(
                "Daily Build",
                "Schedule a daily build.",
                false,
                new StandardFormField(
                    "",
                    new LiteralControl("Every "),
                    this.ddlDaily,
                    new LiteralControl(" days")
                )
            )
            {
                ID = "ctlDailyFieldGroup"
            };

            this.ddlWeekly = new DropDownList();
            for (int i = 1; i <= 4; i++)
                this.ddlWeekly.Items.Add(new ListItem(i.ToString()));

            this.chklWeekly_Days = new CheckBoxList();
            int weekIndex = 0;
            // Enum.GetValues on DayOfWeek yields Sunday (0) through Saturday (6). Items get values
            // "0" to "6", in the same order as the mask characters.
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                this.chklWeekly_Days.Items.Add(new ListItem(Enum.GetName(typeof(DayOfWeek), day), weekIndex.ToString()));
                weekIndex++;
            }

            this.vcstWeeklyDaysSelectedForRecurrence = new StyledCustomValidator();
            // The check applies only to Weekly schedules. SelectedItem is non-null when at least
            // one day is checked.
            this.vcstWeeklyDaysSelectedForRecurrence.ServerValidate += (s, args) => args.IsValid = !(this.ddlFrequency.SelectedValue == "Weekly") || this.chklWeekly_Days.SelectedItem != null;

            this.ctlWeeklyFieldGroup = new FormFieldGroup(
                "Weekly Build",
                "Schedule a weekly build.",
                false,
                new StandardFormField("",
                    new LiteralControl("Every "),
                    this.ddlWeekly,
                    new LiteralControl(" weeks(s) on <br />"),
                    this.chklWeekly_Days,
                    this.vcstWeeklyDaysSelectedForRecurrence
                )
            )
            {
                ID = "ctlWeeklyFieldGroup"
            };

            this.ddlMonthly = new DropDownList();
            // Monthly recurrence every 1 to 12 months.
            for (int i = 1; i <= 12; i++)
                this.ddlMonthly.Items.Add(new ListItem(i.ToString()));

            this.chkMonthlyRelativity_Custom = new RadioButton() { Text = "the ", GroupName = "MonthlyGroup" };
            // The selected text, from First to Last, is saved as the relative week type.
            this.ddlMonthlyRelativity_WeekType = new DropDownList() { Items = { new ListItem("First"), new ListItem("Second"), new ListItem("Third"), new ListItem("Fourth"), new ListItem("Last") } };
            this.ddlMonthlyRelativity_Day = new DropDownList();
            weekIndex = 0;
            foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
            {
                // Values "0" to "6" in DayOfWeek order are saved as the relative weekday value and
                // restored by value.
                this.ddlMonthlyRelativity_Day.Items.Add(new ListItem(Enum.GetName(typeof(DayOfWeek), day), weekIndex.ToString()));
                weekIndex++;
            }
            this.chkMonthlyRelativity_LastDay = new RadioButton() { Text = "the last day of the month", GroupName = "MonthlyGroup" };
            this.chkRecurrence_Day = new RadioButton() { Text = "day ", GroupName = "MonthlyGroup" };
            this.ddlRecurrence_Day = new DropDownList();
            // Fixed day of the month, 1 to 31. It is saved as the monthly day value.
            for (int i = 1; i <= 31; i++)
                this.ddlRecurrence_Day.Items.Add(new ListItem(i.ToString()));

            this.ctlMonthlyFieldGroup = new FormFieldGroup(
                "Monthly Build",
                "Schedule a monthly build.",
                false,
                new StandardFormField(
                    "",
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

            // Both radio buttons share the group "chkDailyFrequency". They have fixed IDs, and the
            // client script looks them up by ClientID.
            this.chkDailyFrequency_Once = new RadioButton() { Text = "Occurs once per day", GroupName = "chkDailyFrequency", ID = "chkDailyFrequency_Once" };
            this.txtDailyFrequency_Once = new TimePicker();

            this.chkDailyFrequency_Recur = new RadioButton() { Text = "Occurs multiple times per day", GroupName = "chkDailyFrequency", ID = "chkDailyFrequency_Recur" };
            this.ddlDailyFrequency_Recur_DayInterval = new DropDownList() { ID = "ddlDailyFrequency_Recur_DayInterval" };
            // Starts with the hour values, matching the Hours units selected by default on the
            // next line.
            for (int i = 1; i <= 23; i++)
                this.ddlDailyFrequency_Recur_DayInterval.Items.Add(new ListItem(i.ToString()));

            this.ddlDailyFrequency_Recur_DayInterval_Units = new DropDownList() { Items = { new ListItem("Hours") { Selected = true }, new ListItem("Minutes") }, ID = "ddlDailyFrequency_Recur_DayInterval_Units" };
            this.txtDailyFrequency_Recur_Start = new TimePicker();
            this.txtDailyFrequency_Recur_End = new TimePicker();

            this.vcstDailyFrequency = new StyledCustomValidator();
            // Valid when either daily frequency option is checked. This is the same condition
            // SaveAutomatedBuild checks before saving.
            this.vcstDailyFrequency.ServerValidate += (s, args) => args.IsValid = this.chkDailyFrequency_Once.Checked || this.chkDailyFrequency_Recur.Checked;

            // Wraps the single time picker so the client script can hide it when the once-per-day
            // option is not checked.
            var ctlOncePerDayAt = new Div()
            {
                ID = "ctlOncePerDayAt",
                Controls = {
 								new LiteralControl("at "),
 								this.txtDailyFrequency_Once
                },
                Style = "margin-left: 20px; margin-top: 5px;"
            };

            // Wraps the interval and time-window inputs so the client script can hide them while
            // the multiple-times option is not checked.
            var ctlMultipleTimesPerDayAt = new Div()
            {
                ID = "ctlMultipleTimesPerDayAt",
                Controls = {
 								new Div() {
 									Controls = {
 										new LiteralControl("every "),
 										this.ddlDailyFrequency_Recur_DayInterval,
 										this.ddlDailyFrequency_Recur_DayInterval_Units
 									},
 									Style = "margin-top: 5px; margin-bottom: 2px;"
 								},
 								new Div() {
 									Controls = {
 										new LiteralControl("between "),
 										this.txtDailyFrequency_Recur_Start,
 										new LiteralControl(" and "),
 										this.txtDailyFrequency_Recur_End
 									}
 								}
                },
                Style = "margin-left: 20px;"
            };

            this.ctlDailyFrequencyFieldGroup = new FormFieldGroup(
                "Daily Frequency",
                "Specify whether the build should happen once on the specified day, or multiple times within a specified window. All times may be entered in either 24-hour or 12-hour formats.",
                false,
                new StandardFormField(
                    string.Empty,
                    this.chkDailyFrequency_Once,
                    ctlOncePerDayAt
                ),
                new StandardFormField(
                    string.Empty,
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

            // The first script shows the container of whichever daily frequency radio button is
            // checked and hides the other. It runs on each change and once at load, so a restored
            // schedule starts with the right container visible.
            this.AdditionalHeadContent.Add(
                new RenderJQueryDocReadyDelegator(w =>
                {
                    w.WriteLine("var changeFunc = function() {");
                    w.WriteLine("  if($('#{0}').attr('checked')) $('#{1}').show(); else $('#{1}').hide();", this.chkDailyFrequency_Once.ClientID, ctlOncePerDayAt.ClientID);
                    w.WriteLine("  if($('#{0}').attr('checked')) $('#{1}').show(); else $('#{1}').hide();", this.chkDailyFrequency_Recur.ClientID, ctlMultipleTimesPerDayAt.ClientID);
                    w.WriteLine("};");
                    w.WriteLine("$('#{0}').change(changeFunc);", this.chkDailyFrequency_Once.ClientID);
                    w.WriteLine("$('#{0}').change(changeFunc);", this.chkDailyFrequency_Recur.ClientID);
                    w.WriteLine("changeFunc();");
                }),
                new RenderJQueryDocReadyDelegator(w =>
                {
                    // Braces are doubled only in lines that have format arguments; the lines
                    // without arguments are written as they are. In the browser, a change of units
                    // clears the interval list and refills it with 1 to 23 for Hours, or 5 to 55
                    // in steps of 5 for Minutes, the same values UpdateDailyFrequencyUnits
                    // produces.
                    w.WriteLine("$('#{0}').change(function() {{", this.ddlDailyFrequency_Recur_DayInterval_Units.ClientID);
                    w.WriteLine("  $('#{0}').html('');", this.ddlDailyFrequency_Recur_DayInterval.ClientID);
                    w.WriteLine("  if($(this).val() == 'Hours') {");
                    w.WriteLine("    for(var i=1;i<24;i++)");
                    w.WriteLine("      $('#{0}').append('<option value=\"'+i+'\">'+i+'</option>');", this.ddlDailyFrequency_Recur_DayInterval.ClientID);
                    w.WriteLine("  } else {");
                    w.WriteLine("    for(var i=5;i<60;i+=5)");
                    w.WriteLine("      $('#{0}').append('<option value=\"'+i+'\">'+i+'</option>');", this.ddlDailyFrequency_Recur_DayInterval.ClientID);
                    w.WriteLine("  }");
                    w.WriteLine("});");
                })
            );

            base.CreateChildControls();
        }

        /// <summary>
        /// Builds a script that hides the daily, weekly and monthly groups, then shows the one
        /// matching the frequency dropdown. The script runs on every change and once immediately,
        /// so an existing schedule opens with only its own group visible.
        /// </summary>
        private string GetFrequencyChangeJavaScript()
        {
            return
                @"var freqChange = function(){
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
        /// ASP.NET event validation rejects a posted dropdown value that was not rendered or
        /// registered. Since the list can be rebuilt in the browser with either unit set, both sets
        /// are registered here before rendering.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Both unit lists can be built in the browser, so every value of both is accepted on postback.
            for (int i = 1; i <= 23; i++)
                this.Page.ClientScript.RegisterForEventValidation(this.ddlDailyFrequency_Recur_DayInterval.UniqueID, i.ToString());
            for (int i = 1; i <= 11; i++)
                this.Page.ClientScript.RegisterForEventValidation(this.ddlDailyFrequency_Recur_DayInterval.UniqueID, (i * 5).ToString());
            base.Render(writer);
        }

        /// <summary>
        /// Clears and refills the interval list for the selected units, which loses the current
        /// selection. Both callers select a value again right after calling it.
        /// </summary>
        private void UpdateDailyFrequencyUnits()
        {
            this.ddlDailyFrequency_Recur_DayInterval.Items.Clear();
            if (this.ddlDailyFrequency_Recur_DayInterval_Units.SelectedValue == "Hours")
            {
                for (int i = 1; i <= 23; i++)
                    this.ddlDailyFrequency_Recur_DayInterval.Items.Add(i.ToString());
            }
            else
            {
                for (int i = 1; i <= 11; i++)
                    this.ddlDailyFrequency_Recur_DayInterval.Items.Add((i * 5).ToString());
            }
        }

        /// <summary>
        /// Splits a minute count into whole hours and the remaining minutes. For example, 135 gives
        /// hours=2 and minutes=15.
        /// </summary>
        private static void SplitMinutes(int in_minutes, out int hours, out int minutes)
        {
            hours = in_minutes / 60;
            minutes = in_minutes % 60;
        }
    }
}
