/*
 * Renders a table of one calendar's views after checking that the calendar exists and that the
 * current user may manage it. Each view's position in cal.Views is put into its edit and delete
 * URLs, so those pages find the view by the same ordering. CalendarScopeDescription turns a view's
 * scope into the Application, Pipeline, Stage and Environment column texts, using "all" where a
 * part is unset. CalendarViewBlock draws the view name as a colored label that opens the edit
 * modal.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Controls;
using Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Calendars;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using ActionButtonContainer = Privobex.Web.Controls.Layout.ActionButtonContainer;
using ModalHyperLink = Privobex.Web.Controls.ModalHyperLink;
using StyledTable = Privobex.Web.Controls.StyledTable;
using Breadcrumb = Privobex.BuildMaster.Web.WebApplication.Controls.Breadcrumb; // the web application's breadcrumb

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Calendars
{
    [PageTitle("Calendar Views")]
    [CanonicalUrl("/calendars/views")]
    internal sealed class CalendarViewsPage : BuildMasterSimplePage
    {
        public static string BuildUrl(int calendarId) => HttpArgumentProvider.BuildUrl<CalendarViewsPage>(BuildMasterSimplePage.Arg("CalendarId", calendarId));

        [QueryStringArgument]
        public int CalendarId { get; set; }

        protected override void CreateChildControls()
        {
            // A null result means no calendar has this id, which is reported as 404 before any
            // permission check.
            var cal = Privobex.BuildMaster.Calendars.Calendar.Create(this.CalendarId);
            if (cal == null)
                throw new HttpException(404, "Calendar not found.");

            if (!cal.IsManangeableByUser(UserContext.Current))
                throw new HttpException(403, "You are not permitted to manage this calendar.");

            var viewsTable = new StyledTable(
                new StyledTableHeaderRow("Name", "Application", "Pipeline", "Stage", "Environment", "")
            );

            // The counter is the view's position in cal.Views and goes into the edit and delete
            // URLs. After the loop it also shows whether any rows were added.
            int viewIndex = 0;
            foreach (var view in cal.Views)
            {
                var description = new CalendarScopeDescription(view.Scope);

                viewsTable.Rows.Add(
                    new StyledTableRow(
                        new CalendarViewBlock(view, editUrl: EditCalendarViewPage.BuildUrl(this.CalendarId, viewIndex)),
                        description.Application,
                        description.Pipeline,
                        description.Stage,
                        description.Environment,
                        new ActionButtonContainer(
                            new SmallDeleteButton
                            {
                                Href = DeleteCalendarViewPage.BuildUrl(this.CalendarId, viewIndex)
                            }
                        )
                    )
                );

                viewIndex++;
            }

            // With no views, one cell spanning all six header columns stands in for the rows.
            if (viewIndex == 0)
            {
                viewsTable.Rows.Add(
                    new StyledTableRow(
                        new StyledTableCell("This calendar has no views.")
                        {
                            ColumnSpan = 6
                        }
                    )
                );
            }

            this.MainContent.Add(
                new Banner(
                    new BannerSection(
                        new Breadcrumb
                        {
                            { $"{cal.Data.Calendar_Name} Calendar", ViewCalendarPage.BuildUrl(cal.Data.Calendar_Id) },
                            { "Manage Calendars", ManageCalendarsPage.BuildUrl() }
                        },
                        new H1("Calendar Views")
                    )
                ),
                new ContentContainer(
                    viewsTable,
                    new ActionButtonContainer(
                        new OpenModalButtonLink(EditCalendarViewPage.BuildUrl(this.CalendarId), "Create View")
                    )
                )
            );
        }
    }

    /// <summary>
    /// Each property is computed on every read, so Application and Environment each do a lookup
    /// every time they are accessed.
    /// </summary>
    internal sealed class CalendarScopeDescription
    {
        private Scope scope;

        public CalendarScopeDescription(Scope scope)
        {
            this.scope = scope;
        }

        /// <summary>
        /// If the cache returns null for the scope's application id, the null-conditional chain
        /// falls through to "all".
        /// </summary>
        public string Application => ApplicationCache.GetApplication(this.scope.ApplicationId)?.Application_Name ?? "all";
        public string Pipeline => string.IsNullOrEmpty(this.scope.PipelineName) ? "all" : this.scope.PipelineName;
        public string Stage => string.IsNullOrEmpty(this.scope.PipelineStageName) ? "all" : this.scope.PipelineStageName;
        /// <summary>
        /// The first extended environment row supplies the name. When there is no row, the column
        /// shows "all".
        /// </summary>
        public string Environment => DB.Environments_GetEnvironment(this.scope.EnvironmentId).Environments_Extended.FirstOrDefault()?.Environment_Name ?? "all";
    }

    internal sealed class CalendarViewBlock : SimpleVirtualCompositeControl
    {
        public CalendarViewBlock(View v, string editUrl = null)
        {
            // The background defaults to #ffffff. When ForegroundColor is null, the text color
            // comes from WUtil.GetContrastingTextColor of that same background. For example, with
            // both colors null the result is "background-color: #ffffff; color: " followed by the
            // contrast color for #ffffff.
            string styleText = "background-color: "+(v.BackgroundColor ?? "#ffffff")+"; color: "+(v.ForegroundColor ?? WUtil.GetContrastingTextColor(v.BackgroundColor ?? "#ffffff"))+";";

            var spanControl = new Span(v.Name)
            {
                Class = "calendar-view-block",
                Style = styleText
            };

            // Without an editUrl the label is a bare span with no link.
            if (editUrl != null)
                this.Controls.Add(new ModalHyperLink(spanControl) { Href = editUrl });
            else
                this.Controls.Add(spanControl);
        }
    }
}
