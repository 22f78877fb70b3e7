using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Web.Security;
using Privobex.Extensibility.UserDirectories;
using Privobex.Security;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Calendars
{
    /// <summary>
    /// A stored calendar and its views. Personal calendars belong to the user named as principal,
    /// team calendars to the members of the group named as principal, and global calendars to
    /// everyone.
    /// </summary>
    public sealed class Calendar
    {
        private readonly Lazy<IList<View>> views;

        private Calendar(Data.Tables.Calendars data)
        {
            this.Data = data;
            // Read once per instance, in the stored order (by view id); each view's Id is its row
            // id, so edits and deletes address the stored row.
            this.views = new Lazy<IList<View>>(
                () => DB.Calendars_GetCalendarViews(data.Calendar_Id)
                    .Select(
                        r =>
                        {
                            var view = Persistence.DeserializeFromPersistedObjectXml<View>(r.CalendarView_Configuration);
                            view.Id = r.CalendarView_Id;
                            return view;
                        })
                    .ToList()
                    .AsReadOnly()
            );
        }

        public Data.Tables.Calendars Data { get; }
        /// <summary>
        /// A calendar stored without a type code (through the Calendars26 procedures) has no
        /// principal either, so it counts as global.
        /// </summary>
        public CalendarType Type => this.Data.CalendarType_Code switch
        {
            Domains.CalendarTypes.Personal => CalendarType.Personal,
            Domains.CalendarTypes.Team => CalendarType.Team,
            _ => CalendarType.Global
        };
        public IList<View> Views => this.views.Value;

        /// <summary>
        /// Returns null for a null id or one that matches no calendar.
        /// </summary>
        public static Calendar Create(int? calendarId)
        {
            if (calendarId == null)
                return null;

            var data = DB.Calendars_GetCalendar(calendarId);
            return data == null ? null : new Calendar(data);
        }

        /// <summary>
        /// The stored type code of a calendar type; null for null.
        /// </summary>
        public static string ConvertType(CalendarType? type) => type switch
        {
            CalendarType.Personal => Domains.CalendarTypes.Personal,
            CalendarType.Team => Domains.CalendarTypes.Team,
            CalendarType.Global => Domains.CalendarTypes.Global,
            _ => null
        };

        /// <summary>
        /// The calendars the user sees: every global calendar, the team calendars of the user's
        /// groups, and the user's own personal calendars; ordered by name.
        /// </summary>
        public static IEnumerable<Calendar> EnumerateUserCalendars(UserContext userContext)
        {
            var user = userContext?.UserInfo;
            return from c in EnumerateCalendars()
                   where c.Type == CalendarType.Global
                      || (user != null && c.Type == CalendarType.Personal && c.Data.Principal_Name == user.Name)
                      || (user != null && c.Type == CalendarType.Team && user.IsMemberOfGroup(c.Data.Principal_Name))
                   select c;
        }

        public static IEnumerable<Calendar> EnumerateCalendarsManageableByUser(UserContext userContext) => EnumerateCalendars().Where(c => c.IsManangeableByUser(userContext));

        /// <summary>
        /// The same rule as the calendar editor: anonymous users manage nothing; a user who may
        /// manage calendars manages all of them; anyone else only their own personal calendars.
        /// </summary>
        public bool IsManangeableByUser(UserContext userContext)
        {
            var user = userContext?.UserInfo;
            if (user == null || user is AnonymousPrincipal)
                return false;

            if (this.Type == CalendarType.Personal && this.Data.Principal_Name == user.Name)
                return true;

            return userContext.CanPerformTask(new ScopedTask(BuildMasterSecuredTask.ManageCalendars, null, null, null));
        }

        private static IEnumerable<Calendar> EnumerateCalendars() => DB.Calendars_GetCalendars().Select(c => new Calendar(c));
    }
}
