/*
 * Shows a modal confirmation for deleting the calendar named by the CalendarId query-string value,
 * and deletes it when the red button posts back. CreateChildControls loads and checks the calendar
 * before it builds the warning. The button's postback handler, DeleteCalendar, removes the
 * calendar and closes the modal.
 */
using System.Web;
using Privobex.BuildMaster.Calendars;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.WebApplication.Controls;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Administration.Calendars
{
    [PageTitle("Delete Calendar")]
    [ModalPage, CanonicalUrl("/calendars/delete")]
    internal sealed class DeleteCalendarPage : BuildMasterSimplePage
    {
        public static string BuildUrl(int id) => HttpArgumentProvider.BuildUrl<DeleteCalendarPage>(Arg(nameof(CalendarId), id));

        [QueryStringArgument]
        public int CalendarId { get; set; }

        protected override void CreateChildControls()
        {
            // A missing calendar ends the request with 404. A calendar that IsManangeableByUser
            // rejects for the current user ends it with 403. Both happen before any markup is
            // built.
            var calendar = Calendar.Create(this.CalendarId);
            if (calendar == null)
                throw new HttpException(404, "Calendar not found.");
            if (!calendar.IsManangeableByUser(Privobex.Security.UserContext.Current))
                throw new HttpException(403, "You are not permitted to manage this calendar.");

            var deleteLink = new PostBackButtonLink("Delete Calendar", this.DeleteCalendar) { Class = "button solid red" };

            // The sentence about other users appears only for non-personal calendars, with the
            // type's enum name lowercased into it.
            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to delete the ", new B(calendar.Data.Calendar_Name), " calendar? ", calendar.Type != CalendarType.Personal ? $"Deleting this {calendar.Type.ToString().ToLower()} calendar will remove the ability for other users to view it. " : "", "This cannot be undone.")
                ),
                new ActionButtonContainer(
                    deleteLink,
                    new CloseModalButtonLink()
                )
            );
        }

        private void DeleteCalendar()
        {
            // Deletes by the query-string id alone, without reloading the calendar here.
            DB.Calendars_DeleteCalendar(this.CalendarId);
            this.CloseModalWindow();
        }
    }
}
