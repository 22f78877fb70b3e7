/*
 * Shows one event occurrence in a modal window. The occurrence id from the query string is looked
 * up once. The first extended record fills the title and a summary table, and each detail record
 * becomes a name/value row in a second table. BuildUrl builds the link that other pages use to
 * open this view.
 */
using System.Linq;
using System.Web.UI.WebControls;
using static Privobex.BuildMaster.Data.DB;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.Security;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Events
{
    [ModalPage]
    [CanonicalUrl("/administration/events/event")]
    [SecuredTaskRequired(BuildMasterSecuredTask.ManageSystemSettings)]
    internal sealed class EventDetailsPage : BuildMasterSimplePage
    {
        /// <summary>
        /// Read from the query string. BuildUrl writes the key for it, so the two names must stay
        /// the same.
        /// </summary>
        [QueryStringArgument]
        public int EventOccurenceId { get; set; }

        protected override void CreateChildControls()
        {
            // One call returns both the extended occurrence records and the detail records used
            // below.
            var results = Events_GetEventOccurrence(EventOccurenceId);
            // First() throws when the lookup returns no extended record, so the id must belong to
            // an existing occurrence.
            var occurrence = results.EventOccurences_Extended.First();

            this.Title = "Event " + WUtil.FormatUtcDateTime(occurrence.Occurence_Date) + " (" + occurrence.Event_Code + ")";

            var ctlEventInformation = new StyledTable
            (
                new StyledTableHeaderRow(new StyledTableHeaderCell("Event Details") { ColumnSpan = 2 }),
                new StyledTableRow("Event", occurrence.Event_Description + " (" + occurrence.Event_Code + ")"),
                new StyledTableRow("Date", WUtil.FormatUtcDateTime(occurrence.Occurence_Date)),
                new StyledTableRow("User", occurrence.User_Name),
                new StyledTableRow("Application", occurrence.Application_Name ?? "not applicable")
            );

            var ctlEventData = new StyledTable
            (
                new StyledTableHeaderRow(new StyledTableHeaderCell("Event Data") { ColumnSpan = 2 })
            );

            foreach (var detail in results.EventOccurenceDetails)
            {
                ctlEventData.Rows.Add(new StyledTableRow(detail.Detail_Name, detail.Detail_Value ?? string.Empty));
            }

            // The table holds only its header row when no detail records came back, so a count of
            // 1 means there is no event data to show.
            if (ctlEventData.Rows.Count == 1)
            {
                ctlEventData.Rows.Add(new StyledTableRow(new StyledTableCell("This event contains no additional data.") { ColumnSpan = 2 }));
            }
            else
            {
                // Row 1 is the first data row after the header, and only its two cells get widths.
                // For example, with three details, rows 1 to 3 exist and only row 1 is sized.
                ctlEventData.Rows[1].Cells[0].Width = Unit.Pixel(150);
                ctlEventData.Rows[1].Cells[1].Width = Unit.Pixel(500);
            }
            
            this.MainContent.Add(
                ctlEventInformation,
                ctlEventData,
                new ActionButtonContainer(new CloseModalButtonLink())
            );
        }

        public static string BuildUrl(int eventOccurenceId)
        {
            // The argument name is the same string as the EventOccurenceId property, spelling
            // included, so keep the two in step.
            return HttpArgumentProvider.BuildUrl<EventDetailsPage>(Arg("EventOccurenceId", eventOccurenceId));
        }
    }
}
