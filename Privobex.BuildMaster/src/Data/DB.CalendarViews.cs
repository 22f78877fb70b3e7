namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Creates or updates a calendar view.
        /// </summary>
        /// <param name="Calendar_Id">Calendar ID.</param>
        /// <param name="CalendarView_Configuration">Serialized calendar configuration.</param>
        /// <param name="CalendarView_Id">New calendar_ID.</param>
        public static System.Nullable<int> CalendarViews_CreateOrUpdateCalendarView(System.Nullable<int> Calendar_Id, string CalendarView_Configuration, System.Nullable<int> CalendarView_Id = null)
        {
            // Leaving CalendarView_Id null creates a new view under Calendar_Id; the returned
            // nullable int is the view's ID.
            return Context.Default.CalendarViews_CreateOrUpdateCalendarView(Calendar_Id, CalendarView_Configuration, CalendarView_Id);
        }
        /// <summary>
        /// Creates or updates a calendar view.
        /// </summary>
        /// <param name="Calendar_Id">Calendar ID.</param>
        /// <param name="CalendarView_Configuration">Serialized calendar configuration.</param>
        /// <param name="CalendarView_Id">New calendar_ID.</param>
        public static System.Threading.Tasks.Task<System.Nullable<int>> CalendarViews_CreateOrUpdateCalendarViewAsync(System.Nullable<int> Calendar_Id, string CalendarView_Configuration, System.Nullable<int> CalendarView_Id = null)
        {
            // The async overload takes the same defaults, so omitting CalendarView_Id also means
            // create here.
            return Context.Default.CalendarViews_CreateOrUpdateCalendarViewAsync(Calendar_Id, CalendarView_Configuration, CalendarView_Id);
        }
    }
}
