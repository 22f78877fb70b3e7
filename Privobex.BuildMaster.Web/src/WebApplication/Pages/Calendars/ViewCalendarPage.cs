/*
 * Shows the month grid for one of the calendars visible to the current user, with year and month
 * selectors and a tab for each calendar. CalendarId, Year and Month come from the query string.
 * Each is optional and falls back to the first calendar and the current month. The selects are
 * registered in a SimpleFilter around the CalendarMonthView. An info box with a create link
 * appears only when the user has no calendars.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.Security;
using Privobex.BuildMaster.Web.WebApplication.Controls.Calendars;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using InfoBox = Privobex.Web.Controls.InfoBox;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Calendars
{
    [PageTitle("Manage Calendars")]
    [CanonicalUrl("/calendars")]
    internal sealed class ViewCalendarPage : BuildMasterSimplePage
    {
        public static string BuildUrl(int? id = null, int? year = null, int? month = null)
        {
            return HttpArgumentProvider.BuildUrl<ViewCalendarPage>(
                SimplePageBase.Arg("CalendarId", id),
                SimplePageBase.Arg("Year", year),
                SimplePageBase.Arg("Month", month));
        }

        [QueryStringArgument(IsOptional = true)]
        public int? CalendarId { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? Year { get; set; }
        [QueryStringArgument(IsOptional = true)]
        public int? Month { get; set; }

        protected override void CreateChildControls()
        {
            var calendars = Privobex.BuildMaster.Calendars.Calendar.EnumerateUserCalendars(Privobex.Security.UserContext.Current).ToList();

            // With no CalendarId this picks the first calendar. An ID that is not among the user's
            // calendars, or an empty list, yields null, and that null is passed to the month view
            // and the tabs.
            var selectedCalendar = calendars.FirstOrDefault(c => this.CalendarId == null || this.CalendarId == c.Data.Calendar_Id);

            // Year and Month fall back separately, so Month=3 with no Year means March of the
            // current year.
            var month = new MonthInfo(
                this.Year ?? MonthInfo.Current.Year,
                this.Month ?? MonthInfo.Current.Month
            );

            var view = new CalendarMonthView(selectedCalendar, month, Privobex.Security.UserContext.Current);

            // Month names follow the current culture; option values run 1 to 12, and the one equal
            // to month.Month is selected.
            var ddlMonth = new Select(
                from i in Enumerable.Range(1, 12)
                select new Option(
                    CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(i),
                    i.ToString(),
                    i == month.Month
                )
            );

            // Offers 2010 through 2024 (15 years), or through the current year if later; a Year
            // outside that range still drives the view but no option is marked selected.
            var ddlYear = new Select(
                from i in Enumerable.Range(2010, Math.Max(15, MonthInfo.Current.Year - 2009))
                select new Option(
                    i.ToString(),
                    i.ToString(),
                    i == month.Year
                )
            );

            // Keyed by the Year and Month query argument names and tied to the view. The filter
            // goes into HeadContent, while the selects themselves sit in the banner below.
            var filters = new SimpleFilter(view)
            {
                {"Year", ddlYear},
                {"Month", ddlMonth}
            };

            this.HeadContent.Add(filters);

            // The whole info box shows only when the calendar list is empty. Its create link opens
            // EditCalendarPage with no ID and is hidden for anonymous users.
            this.MainContent.Add(
                new Banner(
                    "Calendars",
                    new BannerSection("Year:", ddlYear),
                    new BannerSection("Month:", ddlMonth)
                ),
                new ContentContainer(
                    new InfoBox(
                        new Privobex.Web.Controls.SimpleHtml.P("There are no calendars visible to your account. ", "Calendars are used to visualize release dates, past deployments, and other events that have occurred within BuildMaster."),
                        new ActionButtonContainer(
                            new OpenModalButtonLink(EditCalendarPage.BuildUrl(null), "Create Calendar")
                        ) { Visible = !(BuildMaster.Web.Security.WebUserContext.UserInfo is AnonymousPrincipal) }
                    ) { Visible = calendars.Count == 0 },
                    new UserCalendarTabs(calendars, selectedCalendar),
                    view
                )
            );
        }
    }
}
