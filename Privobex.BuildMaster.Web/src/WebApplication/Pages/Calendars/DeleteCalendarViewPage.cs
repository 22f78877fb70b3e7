/*
 * Asks in a modal for confirmation before deleting one calendar view. The view is identified by
 * the calendar id and its position in that calendar's Views list, the same index CalendarViewsPage
 * writes into its delete links. Nothing is removed until the Delete View button posts back. Its
 * callback then deletes the view by database id and closes the modal.
 */
using System;
using System.Linq;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.Security;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.Layout;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;

namespace Privobex.BuildMaster.Web.WebApplication.Pages.Calendars
{
    [PageTitle("Delete Calendar View")]
    [ModalPage]
    [CanonicalUrl("/calendars/views/delete")]
    internal sealed class DeleteCalendarViewPage : BuildMasterSimplePage
    {
        public static string BuildUrl(int id, int viewIndex) => HttpArgumentProvider.BuildUrl<DeleteCalendarViewPage>(BuildMasterSimplePage.Arg("CalendarId", id), BuildMasterSimplePage.Arg("ViewIndex", viewIndex));

        [QueryStringArgument]
        public int CalendarId { get; set; }
        [QueryStringArgument]
        public int ViewIndex { get; set; }

        protected override void CreateChildControls()
        {
            var calendar = Privobex.BuildMaster.Calendars.Calendar.Create(this.CalendarId);
            if (calendar == null)
                throw new HttpException(404, "Calendar not found.");

            if (!calendar.IsManangeableByUser(UserContext.Current))
                throw new HttpException(403, "You are not permitted to manage this calendar.");
            // An index at or past the end of Views becomes a 404 rather than an out-of-range
            // exception. For example, ViewIndex 3 on a calendar with 3 views is rejected.
            if (this.ViewIndex >= calendar.Views.Count)
                throw new HttpException(404, "View not found.");
            var view = calendar.Views[this.ViewIndex];

            var btnDelete = new PostBackButtonLink(
                "Delete View",
                () =>
                {
                    // The delete uses the view's database id, not ViewIndex, so it removes the
                    // view named in the prompt.
                    DB.Calendars_DeleteCalendarView(view.Id);
                    this.CloseModalWindow();
                }
            )
            {
                Class = "button solid red"
            };

            this.MainContent.Add(
                InfoBox.Warning(
                    new P("Are you sure you want to delete the ", new B(view.Name), " view? This cannot be undone.")
                ),
                new ActionButtonContainer(
                    btnDelete,
                    new CloseModalButtonLink()
                )
            );
        }
    }
}
