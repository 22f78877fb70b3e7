/*
 * Renders a titled list with one CalendarViewBlock per view of the calendar, and a "manage views"
 * link shown only when canManage is true. With no views the control is hidden and left empty.
 */
using System.Linq;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Web.WebApplication.Pages.Calendars;
using Privobex.Web.Controls;
using Privobex.Web.Controls.Layout;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Calendars
{
    internal sealed class CalendarViewLegend : Privobex.Web.Controls.SimpleHtml.Div
    {
        public CalendarViewLegend(Calendar c, bool canManage)
        {
            this.Classes.Add("calendar-view-legend");

            // hide if no views
            if (c.Views.Count == 0)
            {
                // Returning here leaves the control with no children, so nothing below runs for a
                // calendar without views.
                this.Visible = false;
                return;
            }

            // The heading's link container is hidden from users who cannot manage the calendar.
            var heading = new TitledContainerHeading(
                "View Legend",
                new ActionButtonContainer(new Privobex.Web.Controls.SimpleHtml.A(CalendarViewsPage.BuildUrl(c.Data.Calendar_Id), "manage views")) { Visible = canManage }
            );

            var content = new Privobex.Web.Controls.SimpleHtml.Ul(c.Views.Select((v, i) => new Privobex.Web.Controls.SimpleHtml.Li(new CalendarViewBlock(v, null))));

            this.Controls.Add(new TitledContainer(heading, content));
        }
    }
}
