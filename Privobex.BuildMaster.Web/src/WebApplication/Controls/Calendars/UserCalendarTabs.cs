/*
 * Shows one underlined tab per calendar, each linking to that calendar's view page, with the
 * selected calendar's tab marked current.
 */
using System.Collections.Generic;
using System.Linq;
using Privobex.BuildMaster.Calendars;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;

namespace Privobex.BuildMaster.Web.WebApplication.Controls.Calendars
{
    internal sealed class UserCalendarTabs : Div
    {
        public UserCalendarTabs(IList<Calendar> calendars, Calendar selected)
        {
            // With zero or one calendar, no tabs are added and the div stays empty.
            if( calendars.Count <= 1 )
                return;

            this.Controls.Add(
                new UnderlinedTabs(
                    from c in calendars
                    select new Tab(
                        c.Data.Calendar_Name,
                        Pages.Calendars.ViewCalendarPage.BuildUrl( c.Data.Calendar_Id ),
                        selected == c
                    )
                )
            );
        }
    }
}
