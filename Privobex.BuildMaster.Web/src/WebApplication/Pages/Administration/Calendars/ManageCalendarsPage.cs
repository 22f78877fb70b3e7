/*
 * Renders the calendar administration page by fetching the calendars from
 * EnumerateCalendarsManageableByUser for the current user, grouping them by type and showing one
 * titled table per type in the order Personal, Global, Team. Each table header has a create link
 * that depends on sign-in state and the global-calendar permission. Each row shows the calendar's
 * name and view count as links to the edit and views pages when the calendar is manageable by the
 * user, and as plain text otherwise. When a type has no calendars, a row spanning all columns says
 * so.
 */
using System.Linq;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Calendars;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Calendars
{
    [PageTitle("Manage Calendars")]
    [CanonicalUrl("/administration/calendars")]
    internal sealed class ManageCalendarsPage : BuildMasterSimplePage
    {
        public static string BuildUrl() => HttpArgumentProvider.BuildUrl<ManageCalendarsPage>();

        protected override void CreateChildControls()
        {
            // One user context is passed to every list, so the create-link permission check and
            // the per-row manageability checks all refer to the same user.
            var uc = UserContext.Current;

            // A lookup returns an empty sequence for a missing key, so a type with no manageable
            // calendars still renders its list with the empty-state row.
            var manageableLookup = Calendar.EnumerateCalendarsManageableByUser(uc).ToLookup(c => c.Type);
            this.MainContent.Add(
                new SimpleAdministrationBanner(
                    "Manage Calendars"
                ),
                new ContentContainer(
                    new CalendarList(CalendarType.Personal, manageableLookup[CalendarType.Personal], uc),
                    new CalendarList(CalendarType.Global, manageableLookup[CalendarType.Global], uc),
                    new CalendarList(CalendarType.Team, manageableLookup[CalendarType.Team], uc)
                )
            );
        }

        /// <summary>
        /// Builds one titled table for a single calendar type from the calendars already grouped
        /// for that type.
        /// </summary>
        private sealed class CalendarList : Div
        {
            /// <summary>
            /// The calendars sequence is enumerated twice, once by the row query and once by Any
            /// for the empty-state row, so it must yield the same items each time it is enumerated,
            /// as a lookup grouping does.
            /// </summary>
            public CalendarList(CalendarType type, System.Collections.Generic.IEnumerable<Calendar> calendars, UserContext userContext)
            {
                this.Classes.Add("calendar-list");

                // The scoped task has no application, environment or other scope, so only a global
                // grant of the permission counts.
                bool canManageGlobal = userContext.CanPerformTask(new ScopedTask(BuildMasterSecuredTask.ManageGlobalCalendars, null, null, null));

                // The table has five columns: name, principal, view count, last-modified text and
                // a delete button. The empty-state cell spans all five, so adding or removing a
                // column means changing the header row and that ColumnSpan together.
                // IsManangeableByUser is called twice per row, once for the name cell and once for
                // the views cell.
                this.Controls.Add(
                    new TitledContainer(
                        new TitledContainerHeading(
                            type.ToString(),
                            new ActionButtonContainer(
                                new ModalHyperLink(EditCalendarPage.BuildUrl(null, type), "create")
                            )
                            {
                                // Anonymous users never see the create link; signed-in users may
                                // always create personal calendars but need the global permission
                                // for the other types.
                                Visible = !(Web.Security.WebUserContext.UserInfo is Web.Security.AnonymousPrincipal)
                                    && (type == CalendarType.Personal || canManageGlobal)
                            }
                        ),
                        new StyledTable(
                            new StyledTableHeaderRow("Name", "Principal", "Views", "Last Modified", ""),
                            from c in calendars
                            select new StyledTableRow(
                                c.IsManangeableByUser(userContext) ? (object)new ModalHyperLink(EditCalendarPage.BuildUrl(c.Data.Calendar_Id), c.Data.Calendar_Name) : new Span(c.Data.Calendar_Name),
                                c.Data.Principal_Name,
                                c.IsManangeableByUser(userContext) ? (object)new A(CalendarViewsPage.BuildUrl(c.Data.Calendar_Id), c.Views.Count + " views") : new Span(c.Views.Count + " views"),
                                WUtil.FormatFriendlyUserActionTime(c.Data.ModifiedBy_User_Name, c.Data.ModifiedOn_Date, DateTimeFormat.DateTime),
                                new ActionButtonContainer(
                                    new SmallDeleteButton
                                    {
                                        Href = DeleteCalendarPage.BuildUrl(c.Data.Calendar_Id)
                                    }
                                )
                            ),
                            new StyledTableRow(new StyledTableCell("There are no calendars in this context.") { ColumnSpan = 5 }) { Visible = !calendars.Any() }
                        )
                    )
                );
            }
        }
    }
}
