namespace Privobex.BuildMaster.Data
{
    public static partial class DB
    {
        /// <summary>
        /// Creates or updates a calendar.
        /// </summary>
        /// <param name="Calendar_Name">Calendar name.</param>
        /// <param name="Calendar_Configuration">Serialized calendar configuration.</param>
        /// <param name="Calendar_Id">New calendar_ID.</param>
        public static System.Nullable<int> Calendars26_CreateOrUpdateCalendar(string Calendar_Name, string Calendar_Configuration, System.Nullable<int> Calendar_Id = null)
        {
            // Leaving Calendar_Id null asks the procedure to create a calendar, and the returned
            // nullable int carries the resulting ID; passing an existing ID targets that calendar
            // instead.
            return Context.Default.Calendars26_CreateOrUpdateCalendar(Calendar_Name, Calendar_Configuration, Calendar_Id);
        }
        /// <summary>
        /// Creates or updates a calendar.
        /// </summary>
        /// <param name="Calendar_Name">Calendar name.</param>
        /// <param name="Calendar_Configuration">Serialized calendar configuration.</param>
        /// <param name="Calendar_Id">New calendar_ID.</param>
        public static System.Threading.Tasks.Task<System.Nullable<int>> Calendars26_CreateOrUpdateCalendarAsync(string Calendar_Name, string Calendar_Configuration, System.Nullable<int> Calendar_Id = null)
        {
            // The task is handed back unawaited, so the new calendar ID is only available once the
            // caller awaits it.
            return Context.Default.Calendars26_CreateOrUpdateCalendarAsync(Calendar_Name, Calendar_Configuration, Calendar_Id);
        }
        /// <summary>
        /// Deletes a calendar.
        /// </summary>
        /// <param name="Calendar_Id">Calendar ID.</param>
        public static void Calendars26_DeleteCalendar(System.Nullable<int> Calendar_Id)
        {
            // Nothing is returned, so a caller cannot tell from this method whether any calendar
            // matched the ID.
            Context.Default.Calendars26_DeleteCalendar(Calendar_Id);
        }
        /// <summary>
        /// Deletes a calendar.
        /// </summary>
        /// <param name="Calendar_Id">Calendar ID.</param>
        public static System.Threading.Tasks.Task Calendars26_DeleteCalendarAsync(System.Nullable<int> Calendar_Id)
        {
            // The returned task completes once the procedure has finished; exceptions appear on
            // await rather than at the call.
            return Context.Default.Calendars26_DeleteCalendarAsync(Calendar_Id);
        }
        /// <summary>
        /// Retrieves a calendar.
        /// </summary>
        /// <param name="Calendar_Id">Calendar ID.</param>
        public static Tables.Calendars26 Calendars26_GetCalendar(System.Nullable<int> Calendar_Id)
        {
            // The result is a single row object; what comes back for an unknown ID is decided by
            // the context, not by this wrapper.
            return Context.Default.Calendars26_GetCalendar(Calendar_Id);
        }
        /// <summary>
        /// Retrieves a calendar.
        /// </summary>
        /// <param name="Calendar_Id">Calendar ID.</param>
        public static System.Threading.Tasks.Task<Tables.Calendars26> Calendars26_GetCalendarAsync(System.Nullable<int> Calendar_Id)
        {
            // The task is returned directly without awaiting, the same pattern as the synchronous
            // overload.
            return Context.Default.Calendars26_GetCalendarAsync(Calendar_Id);
        }
        /// <summary>
        /// Retrieves all calendars.
        /// </summary>
        public static System.Collections.Generic.IList<Tables.Calendars26> Calendars26_GetCalendars()
        {
            // ToList reads every calendar into memory before returning, so the list stays usable
            // after the data reader is closed.
            return System.Linq.Enumerable.ToList(Context.Default.Calendars26_GetCalendars());
        }
        /// <summary>
        /// Retrieves all calendars.
        /// </summary>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Calendars26>> Calendars26_GetCalendarsAsync()
        {
            // The list is produced by the context's async call, so materialization happens there
            // rather than in this method.
            return Context.Default.Calendars26_GetCalendarsAsync();
        }
        /// <summary>
        /// Retrieves the release target dates for a given rolling date range.
        /// </summary>
        /// <param name="Calendar_Id">Filters data by the specified calendar.</param>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        public static System.Collections.Generic.IList<Tables.Calendars_ReleaseTargetDates> Calendars26_GetReleaseTargetDates(System.Nullable<int> Calendar_Id, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date)
        {
            // This returns the same row type as Calendars_GetReleaseTargetDates but filters by
            // calendar instead of by application, environment and pipeline.
            return System.Linq.Enumerable.ToList(Context.Default.Calendars26_GetReleaseTargetDates(Calendar_Id, Start_Date, End_Date));
        }
        /// <summary>
        /// Retrieves the release target dates for a given rolling date range.
        /// </summary>
        /// <param name="Calendar_Id">Filters data by the specified calendar.</param>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Calendars_ReleaseTargetDates>> Calendars26_GetReleaseTargetDatesAsync(System.Nullable<int> Calendar_Id, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date)
        {
            // The three arguments go to the context in declaration order; changing the order here
            // would silently swap the dates.
            return Context.Default.Calendars26_GetReleaseTargetDatesAsync(Calendar_Id, Start_Date, End_Date);
        }
        /// <summary>
        /// Retrieves the scheduled promotions for a given rolling date range.
        /// </summary>
        /// <param name="Calendar_Id">Filters data by the specified calendar.</param>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        public static System.Collections.Generic.IList<Tables.Calendars_ScheduledPromotions> Calendars26_GetScheduledPromotions(System.Nullable<int> Calendar_Id, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date)
        {
            // ToList runs the procedure immediately, so the rows reflect the schedule as it was at
            // the moment of the call.
            return System.Linq.Enumerable.ToList(Context.Default.Calendars26_GetScheduledPromotions(Calendar_Id, Start_Date, End_Date));
        }
        /// <summary>
        /// Retrieves the scheduled promotions for a given rolling date range.
        /// </summary>
        /// <param name="Calendar_Id">Filters data by the specified calendar.</param>
        /// <param name="Start_Date">One end of the range to find calendar data.</param>
        /// <param name="End_Date">One end of the range to find calendar data.</param>
        public static System.Threading.Tasks.Task<System.Collections.Generic.IList<Tables.Calendars_ScheduledPromotions>> Calendars26_GetScheduledPromotionsAsync(System.Nullable<int> Calendar_Id, System.Nullable<System.DateTime> Start_Date, System.Nullable<System.DateTime> End_Date)
        {
            // The task is returned unawaited; the caller owns awaiting it and handling any
            // database error.
            return Context.Default.Calendars26_GetScheduledPromotionsAsync(Calendar_Id, Start_Date, End_Date);
        }
    }
}
