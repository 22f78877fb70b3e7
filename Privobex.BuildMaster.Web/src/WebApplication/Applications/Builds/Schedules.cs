/*
 * Lists an application's automated build schedules in a four-column table and offers modal pages
 * to create, edit or delete them. CreateChildControls reads every schedule row once and adds a
 * name, type, details and action cell for each. It hands each row to the nested
 * AutomatedBuildDetails control, which renders type-specific text from the same DataRow. Create
 * and edit links open modals that name the table in UpdateOnClose, and PartialRender writes only
 * that table. Delete goes through a delegate URL handled by DeleteBuildSchedule, which redirects
 * back only to a URL that IsLocalUrl accepts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Extensibility.BuildImporters;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications;
using Privobex.BuildMaster.Web.WebApplication.Pages.Applications.Builds;
using Privobex.Data;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using InfoBox = Privobex.BuildMaster.Web.Controls.InfoBox;
using ModalHyperLink = Privobex.BuildMaster.Web.Controls.ModalHyperLink;

namespace Privobex.BuildMaster.Web.WebApplication.Applications.Builds
{
    [Tag("build-schedules")]
    public sealed class Schedules : BuildPageBase
    {
        /// <summary>
        /// Set in CreateChildControls and read in PartialRender, so child controls must have been
        /// created before a partial render.
        /// </summary>
        private BuildMasterStyledTable tblSchedules;

        protected override SecuredTask[] TasksPerformed { get { return new[] { SecuredTasks.BuildMaster_Builds_ConfigureSchedules }; } }

        /// <summary>
        /// Initializes a new instance of the Schedules class.
        /// </summary>
        public Schedules()
        {
            this.Title = ApplicationContext.ApplicationName + " Automated Builds";
        }

        /// <summary>
        /// Performs an action on a control that has AllowPartialRender set to true.
        /// </summary>
        protected override void PartialRender(HtmlTextWriter writer, string data)
        {
            // Only the schedules table is written, and it is the control the create and edit links
            // name in UpdateOnClose, so a refresh after a modal redraws the list without the rest
            // of the page.
            tblSchedules.RenderControl(writer);
        }

        protected override void CreateChildControls()
        {
            tblSchedules = new BuildMasterStyledTable { ID = "tblSchedules" };
            // Four header cells: name 250 wide, type, details 450 wide, and a 75-wide column for
            // the edit and delete icons. This header is row 0, which the empty-table check below
            // depends on.
            tblSchedules.AddHeaderRow().AddHeaderCell("Name").WidthLastCell(250).AddHeaderCell("Type").AddHeaderCell("Details").WidthLastCell(450).AddHeaderCell(" ").WidthLastCell(75);

            // Opens the provider picker rather than a schedule page, because the SCM schedule page
            // is built from a provider id chosen there.
            OpenModalButtonLink lnkScm = new OpenModalButtonLink
            {
                Href = WUtil.RoutedUrl<SelectSourceControlProviderType>(),
                InnerText = "Create New SCM Triggered Build",
                UpdateOnClose = tblSchedules,
                ModalWidth = 750,
                ModalHeight = 675
            };

            // Null schedule and workflow ids, unlike the ids GetEditUrl passes, name no existing
            // schedule.
            OpenModalButtonLink lnkUrl = new OpenModalButtonLink
            {
                Href = UrlTriggeredBuildPage.BuildUrl(this.ApplicationId, null, null),
                InnerText = "Create New URL Triggered Build",
                UpdateOnClose = tblSchedules,
                ModalWidth = 750,
                ModalHeight = 675
            };

            OpenModalButtonLink lnkTime = new OpenModalButtonLink
            {
                Href = RecurringBuildPage.BuildUrl(this.ApplicationId, null, null),
                InnerText = "Create New Recurring Build",
                UpdateOnClose = tblSchedules,
                ModalWidth = 750,
                ModalHeight = 675
            };

            // Each DataRow is read by column name here, in GetEditUrl and in
            // AutomatedBuildDetails, so those column names must stay in this result set.
            foreach (DataRow scheduleRow in StoredProcs.BuildSchedules_GetBuildSchedules(ApplicationContext.ApplicationId, null).ExecuteDataTable().Rows)
            {
                var row = tblSchedules.AddRow();

                // Direct string casts throw if Schedule_Name or Schedule_Type is DBNull.
                row.AddCell((string)scheduleRow["Schedule_Name"]);
                row.AddCell((string)scheduleRow["Schedule_Type"]);
                // ParentTable is passed so links inside the details can refresh this same table
                // when their modal closes.
                row.AddCell(
                    new AutomatedBuildDetails(scheduleRow) { ParentTable = tblSchedules }
                );
                // GetEditUrl throws for an unrecognised schedule type, so one such row stops the
                // whole page from being built.
                row.AddCell(
                    new ActionButtonContainer(
                        new ModalHyperLink
                        {
                            ImageUrl = "~/Resources/Images/Icons/smallediticon.svg",
                            NavigateUrl = GetEditUrl(scheduleRow),
                            UpdateOnClose = tblSchedules,
                            ModalWidth = 750,
                            ModalHeight = 675
                        },
                        new ImageTextHyperLink
                        {
                            ImageUrl = "~/Resources/Images/Icons/smalldeleteicon.svg",
                            NavigateUrl = WUtil.CreateDelegateWithArgs(DeleteBuildSchedule, "scheduleId", scheduleRow["Schedule_Id"].ToString()),
                            OnClientClick = "return confirm('Are you sure you want to delete this build schedule?');"
                        }
                    )
                );
            }

            // A count of 1 means only the header row exists; the message row then spans as many
            // columns as the header has, four here.
            if (tblSchedules.Rows.Count == 1)
                tblSchedules.AddRow().AddCell("There are no automatic builds set up for this application.").ColSpanLastCell(tblSchedules.Rows[0].Cells.Count);

            // These controls appear on the page in this order: breadcrumb, note, license warning,
            // table, then the create buttons.
            this.MainContent.Add(
                new Breadcrumb
                {
                    { ApplicationContext.ApplicationName, ApplicationOverviewPage.BuildUrl(this.ApplicationId) },
                    { "Automatic Builds", string.Empty }
                },
                new InfoBox
                {
                    BoxType = InfoBox.InfoBoxTypes.Note,
                    Controls = { new LiteralControl("There are no active releases for this application, therefore none of its build schedules will be executed.") },
                    Visible = StoredProcs.Releases_GetReleases(ApplicationContext.ApplicationId, ReleaseStatus.Active, null).ExecuteDataTable().Rows.Count == 0
                },
                new UpgradeOverview
                {
                    PlusFeatureCode = UpgradeCodes.BuildSchedulesUnlimited,
                    WarningText = "The current license does not permit more than 1 build schedule per application.",
                    ControlsToHide = { lnkScm, lnkTime, lnkUrl }
                },
                tblSchedules,
                new ActionButtonContainer(lnkScm, lnkTime, lnkUrl)
            );
        }

        /// <summary>
        /// Deletes the requested BuildSchedule.
        /// </summary>
        /// <param name="context">The context.</param>
        private static void DeleteBuildSchedule(System.Web.HttpContext context)
        {
            // The handler repeats the page's task check itself and throws before anything is
            // deleted when the current user lacks that task.
            if (!WebUserContext.Current.IsAuthorizedForTask(SecuredTasks.BuildMaster_Builds_ConfigureSchedules))
                throw new SecurityException();

            // int.Parse throws if scheduleId is missing or not a number, in which case nothing is
            // deleted.
            StoredProcs.BuildSchedules_DeleteBuildSchedule(int.Parse(context.Request.QueryString["scheduleId"])).ExecuteNonQuery();

            var returnUrl = context.Request.QueryString["returnUrl"];
            // Any returnUrl that IsLocalUrl rejects, including a missing one, sends the user to
            // the application root instead.
            context.Response.Redirect(IsLocalUrl(context, returnUrl) ? returnUrl : context.Request.ApplicationPath);
        }

        private static bool IsLocalUrl(System.Web.HttpContext context, string url)
        {
            // Null, empty, or text with leading or trailing whitespace is rejected first, so " /x"
            // is false even though "/x" is true.
            if (string.IsNullOrEmpty(url) || url != url.Trim())
                return false;

            // App-relative paths such as "~/builds" are accepted.
            if (url.StartsWith("~/"))
                return true;

            // A single leading slash is local: "/" and "/builds" return true, while "//host" and
            // "/\host" return false because they can name another host.
            if (url.StartsWith("/"))
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');

            // A leading backslash is refused outright.
            if (url.StartsWith("\\"))
                return false;

            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Host, context.Request.Url.Host, StringComparison.OrdinalIgnoreCase);
            }

            // Anything left is accepted when it parses as a relative URI, for example
            // "Schedules.aspx?x=1".
            return Uri.TryCreate(url, UriKind.Relative, out uri);
        }

        /// <summary>
        /// Maps the schedule type to its edit page, and only SCM-triggered schedules use the
        /// provider id. An unrecognised type throws InvalidDataException.
        /// </summary>
        private static string GetEditUrl(DataRow scheduleRow)
        {
            var type = (string)scheduleRow["Schedule_Type"];
            var appId = (int)scheduleRow["Application_Id"];
            var id = (int)scheduleRow["Schedule_Id"];
            // "as int?" turns DBNull into null instead of throwing. For an SCM-triggered row with
            // no provider id, the .Value below throws.
            var scmproviderId = scheduleRow["SourceControl_Provider_Id"] as int?;
            var workflowId = scheduleRow["Releasefilter_Workflow_Id"] as int?;

            if (type == BuildScheduleTypes.Recurring)
                return RecurringBuildPage.BuildUrl(appId, id, workflowId);
            else if (type == BuildScheduleTypes.UrlTriggered)
                return UrlTriggeredBuildPage.BuildUrl(appId, id, workflowId);
            else if (type == BuildScheduleTypes.ScmTriggered)
                return ScmTriggeredBuildPage.BuildUrl(appId, scmproviderId.Value, id, workflowId);
            else
                throw new InvalidDataException("Invalid schedule type");
        }

        /// <summary>
        /// Renders the details cell for one schedule row as a div with class scheduleDetails. The
        /// row is kept and read again while child controls are built, so it must stay valid until
        /// then.
        /// </summary>
        private sealed class AutomatedBuildDetails : WebControl
        {
            private DataRow scheduleRow;
            private string ScheduleType { get { return (string)scheduleRow["Schedule_Type"]; } }

            /// <summary>
            /// Must be set before child controls are created, because AddScmTriggeredControls
            /// copies it into the provider link's UpdateOnClose.
            /// </summary>
            public BuildMasterStyledTable ParentTable { get; set; }

            public AutomatedBuildDetails(DataRow scheduleRow)
                : base(HtmlTextWriterTag.Div)
            {
                this.scheduleRow = scheduleRow;
                this.CssClass = "scheduleDetails";
            }

            protected override void CreateChildControls()
            {
                // Unknown types throw here just as in GetEditUrl.
                if (ScheduleType == BuildScheduleTypes.ScmTriggered)
                    AddScmTriggeredControls();
                else if (ScheduleType == BuildScheduleTypes.UrlTriggered)
                    AddUrlTriggeredControls();
                else if (ScheduleType == BuildScheduleTypes.Recurring)
                    AddRecurringControls();
                else
                    throw new InvalidOperationException("Invalid ScheduleType");
            }
            private void AddScmTriggeredControls()
            {
                // Opens the provider div and span without closing them, so the provider link and
                // the closing literal that follow must stay in this order for the markup to be
                // well formed. The path is HTML-encoded before it goes into the format.
                this.Controls.AddLiteral(
                    "<div>SCM Path to Monitor: <span>{0}</span></div>" +
                    "<div>SCM Provider: <span>", HttpUtility.HtmlEncode(scheduleRow["SourceControl_Path_Name"].ToString()));
                this.Controls.Add(
                    new ModalHyperLink
                    {
                        Text = (string)scheduleRow["SourceControl_Provider_Name"],
                        NavigateUrl = WUtil.RoutedUrl<Privobex.BuildMaster.Web.WebApplication.Administration.Providers.EditProvider>("providerId=" + scheduleRow["SourceControl_Provider_Id"]),
                        UpdateOnClose = ParentTable,
                        ModalWidth = 750,
                        ModalHeight = 675
                    }
                );
                this.Controls.AddLiteral("</span></div>");
                this.Controls.AddLiteral("<div>Quiet Period: <span>");
                // Boxed Equals compares type as well as value, so the column is expected as a
                // short. Zero shows "no quiet period" and 15 shows "15 minutes".
                if (scheduleRow["SourceControl_QuietPeriod_Minutes"].Equals((short)0))
                    this.Controls.AddLiteral("<i>no quiet period</i>");
                else
                    this.Controls.AddLiteral("{0} minutes", scheduleRow["SourceControl_QuietPeriod_Minutes"]);
                this.Controls.AddLiteral("</span></div>");

                this.Controls.AddLiteral("<div>Status: <span>");
                this.Controls.Add(GetStatusImage());
                this.Controls.AddLiteral("</span></div>");
            }
            private void AddUrlTriggeredControls()
            {
                this.Controls.AddLiteral(
                    "<div>Trigger URL: <span>{0}{1}</span></div>" +
                    "<div>IP Restriction: <span>{2}</span></div>" +
                    "<div>Username/Password: <span> {3} / {4} </span></div>" +
                    "<div>Status: <span>",
                    Privobex.BuildMaster.Util.CoalesceStr(CoreExConfig.BuildMaster_BaseUrl, "http://" + System.Environment.MachineName),
                    Privobex.BuildMaster.Web.WebApplication.SimpleHandlers.UrlTriggeredBuildHandler.BuildUrl((int)scheduleRow["Schedule_Id"]),
                    Privobex.BuildMaster.Util.CoalesceStr(HttpUtility.HtmlEncode(scheduleRow["Url_AllowedIP_CSV"].ToString().Replace(",", ", ")), "<i>(no restriction)</i>"),
                    Privobex.BuildMaster.Util.CoalesceStr(HttpUtility.HtmlEncode(scheduleRow["Url_Username_Text"].ToString()), "<i>none</i>"),
                    string.IsNullOrEmpty(scheduleRow["Url_Password_Text"].ToString()) ? "<i>none</i>" : "********"
                );
                this.Controls.Add(GetStatusImage());
                this.Controls.AddLiteral("</span></div>");

                // Appends the build importer line, or nothing when the row has no importer
                // configuration.
                this.Controls.AddLiteral(GetImporterDescription());
            }
            private void AddRecurringControls()
            {
                this.Controls.AddLiteral(
                    "<div>Description: <span>{0}</span></div>",
                    GetRecurringDescription()
                );

                this.Controls.AddLiteral("<div>Status: <span>");
                this.Controls.Add(GetStatusImage());
                this.Controls.AddLiteral("</span></div>");

                this.Controls.AddLiteral(GetImporterDescription());
            }
            private string GetImporterDescription()
            {
            	// DBNull turns into an empty string through ToString, so a missing configuration
            	// also yields no importer line.
            	var imporerString = scheduleRow["BuildImporter_Configuration"].ToString();
                if (string.IsNullOrEmpty(imporerString))
                    return string.Empty;

                // The stored XML is turned back into an importer object only to learn its type;
                // the cast throws if it is not a BuildImporterBase.
                var importer = (BuildImporterBase)Privobex.BuildMaster.Util.Persistence.DeserializeFromPersistedObjectXml(imporerString);

                // The displayed name comes from the BuildImporterProperties attribute on the
                // importer's type and is HTML-encoded before output.
                var importerProps = Privobex.BuildMaster.Util.Reflection.GetCustomAttribute<Privobex.BuildMaster.Extensibility.BuildImporters.BuildImporterPropertiesAttribute>(importer.GetType());
                return string.Format("<div>Build Importer: <span>{0}</span></div>", HttpUtility.HtmlEncode(importerProps.Name));
            }
            /// <summary>
            /// Builds the sentence for recurring schedules: a frequency part chosen by
            /// Recurrence_Type, then a time part from the start, interval and end minutes. For
            /// example, Daily with value 2, no interval and start 540 gives "Builds will be created
            /// every 2 days at 9:00 AM" in an en-US culture.
            /// </summary>
            private string GetRecurringDescription()
            {
                var sb = new StringBuilder();
                sb.Append("Builds will be created ");
                int? dailyEnd;

                if (scheduleRow["Recurrence_Type"].Equals("Daily"))
                {
                    var days = (int)scheduleRow["RecurrenceFrequency_Value"];
                    if (days == 1)
                        sb.Append("every day");
                    else
                        sb.AppendFormat("every {0} days", days);
                }
                else if (scheduleRow["Recurrence_Type"].Equals("Weekly"))
                {
                    var weeks = (int)scheduleRow["RecurrenceFrequency_Value"];
                    // A frequency of 1 adds no prefix, so the day list below stands on its own.
                    if (weeks != 1)
                        sb.AppendFormat("every {0} weeks on ", weeks);

                    var days = GetDaysOfWeekFromMask((string)scheduleRow["RecurrenceWeeklyDay_Mask"]);
                    // "NYYYYYN" marks Monday through Friday, because position 0 is Sunday in
                    // DayOfWeek; the raw mask is tested before the parsed day list.
                    if (scheduleRow["RecurrenceWeeklyDay_Mask"].Equals("NYYYYYN"))
                        sb.Append("every weekday");
                    else if (days.Length == 1)
                        sb.Append("every " + days[0].ToString());
                    else
                    {
                        // Joins days in English: two days give "every Monday and Friday", and
                        // three give "every Monday, Wednesday, and Friday". A mask with no Y adds
                        // nothing.
                        for (int i = 0; i < days.Length; i++)
                        {
                            if (i == 0)
                                sb.Append("every ");

                            if (i == days.Length - 1)
                                sb.Append("and " + days[i].ToString());
                            else if (days.Length > 2)
                                sb.Append(days[i].ToString() + ", ");
                            else
                                sb.Append(days[i].ToString() + " ");
                        }
                    }
                }
                else if (scheduleRow["Recurrence_Type"].Equals("Monthly"))
                {
                    var months = (int)scheduleRow["RecurrenceFrequency_Value"];
                    if (months == 1)
                        sb.Append("every month on ");
                    else
                        sb.AppendFormat("every {0} months on ", months);

                    // "as byte?" yields null for DBNull, so the fixed-day phrase appears only when
                    // a day number is stored; 3 gives "the 3rd day of the month".
                    int? days = (scheduleRow["RecurrenceMonthlyDay_Value"] as byte?);
                    if (days != null)
                        sb.AppendFormat("the {0} day of the month", Ordinal(days.Value));

                    // The three monthly forms are tested independently rather than as
                    // alternatives, and each adds its own phrase when its column is set.
                    if (scheduleRow["RecurrenceMonthlyRelativityDay_Type"].Equals("Last"))
                        sb.Append("the last day of the month");

                    // DBNull becomes an empty string, which skips the relative-week form.
                    // Otherwise "First" with weekday byte 1 gives "the first Monday of the month".
                    var week = scheduleRow["RecurrenceMonthlyRelativityWeek_Type"].ToString().ToLower();
                    if (!string.IsNullOrEmpty(week))
                    {
                        var day = (DayOfWeek)(byte)scheduleRow["RecurrenceMonthlyRelativityWeekDay_Value"];
                        sb.AppendFormat("the {0} {1} of the month", week, day);
                    }
                }
                else
                    throw new InvalidDataException("Recurrence type is not daily, weekly, or monthly");

                // Interval and end are read as nullable shorts. The start time goes through
                // Convert.ToInt32, so it accepts any numeric column type but throws on DBNull.
                int? dailyInterval = scheduleRow["DailyInterval_Minutes"] as short?;
                int startTime = Convert.ToInt32(scheduleRow["StartTime_Minutes"]);
                dailyEnd = scheduleRow["EndTime_Minutes"] as short?;

                if (dailyInterval != null)
                {
                    // Whole hours take priority: 120 gives "2 hours", 60 gives "1 hour", and 90
                    // also gives "1 hour" through integer division. Below an hour, 45 gives "45
                    // minutes".
                    int hours = dailyInterval.Value / 60;
                    string interval = hours > 0 ? hours.ToString() + " hour" + ((hours > 1) ? "s" : "") : dailyInterval + " minutes";

                    // With interval 120, start 480 and end 1020, the tail reads ", once every 2
                    // hours starting at 8:00 AM until 5:00 PM" in en-US.
                    sb.AppendFormat(", once every {0} starting at {1}", interval, ToTime(startTime));
                    if (dailyEnd != null)
                        sb.AppendFormat(" until {0}", ToTime(dailyEnd.Value));
                }
                else
                    sb.AppendFormat(" at {0}", ToTime(startTime));

                return sb.ToString();
            }

            /// <summary>
            /// Adds an English ordinal suffix. Remainders 11, 12 and 13 take "th" first, so 11 and
            /// 112 end in "th"; otherwise the last digit decides: 1 gives "1st", 22 "22nd", 23
            /// "23rd", 14 "14th".
            /// </summary>
            private static string Ordinal(int num)
            {
                switch (num % 100)
                {
                    case 11:
                    case 12:
                    case 13:
                        return num.ToString() + "th";
                }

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
            /// Character i of the mask maps to DayOfWeek i, with Sunday at 0. Only the first seven
            /// characters are read, and a shorter mask throws IndexOutOfRangeException.
            /// </summary>
            private static DayOfWeek[] GetDaysOfWeekFromMask(string weeklyDayMask)
            {
                List<DayOfWeek> days = new List<DayOfWeek>();
                for (int i = 0; i < 7; i++)
                {
                    if (weeklyDayMask[i].Equals('Y'))
                        days.Add((DayOfWeek)i);
                }

                return days.ToArray();
            }
            private static string ToTime(int minutesFromMidnight)
            {
                // Adds the minutes to a fixed midnight so the current culture formats them as a
                // clock time: 570 gives 9:30 AM in en-US. Values of 1440 or more wrap to the next
                // day's clock time.
                DateTime time = new DateTime(2000, 1, 1).AddMinutes(minutesFromMidnight);
                return time.ToShortTimeString();
            }
            /// <summary>
            /// Returns an icon and its caption as a pair of controls. Only "Y" counts as active;
            /// every other value, including DBNull, is shown as inactive.
            /// </summary>
            private Control[] GetStatusImage()
            {
                if (scheduleRow["Active_Indicator"].Equals("Y"))
                    return new Control[] {
                        new StatusImg { Status = StatusType.Success },
                        new LiteralControl(" Active (this automatic build will execute)")
                    };
                else
                    return new Control[] {
                        new StatusImg { Status = StatusType.NotApplicable },
                        new LiteralControl(" Inactive (this automatic build will <b>not</b> execute)")
                    };
            }
        }
    }
}
