/*
 * Numbered from 0, so Personal is the default value.
 */
namespace Privobex.BuildMaster.Calendars;

public enum CalendarType
{
    Personal,
    Team,
    Global,
}
