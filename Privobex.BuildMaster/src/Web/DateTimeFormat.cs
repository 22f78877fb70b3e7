/*
 * Declares a fixed set of named date and time format choices, with no formatting logic of its own.
 */
namespace Privobex.BuildMaster.Web;

public enum DateTimeFormat
{
    /// <summary>
    /// Full is 0, so it is also default(DateTimeFormat); reordering or inserting members shifts
    /// every later numeric value.
    /// </summary>
    Full,
    Short,
    Relative,
    DateOnly,
    DateTime24Short,
    ISO8601,
    DateAndTime,
    FullDateAndFullTime,
    Long,
    FriendlyPhrase,
    Friendly,
    AbsoluteDateTime,
    /// <summary>
    /// Default is 12 and is not the enum's default value.
    /// </summary>
    Default,
    R,
    DateTime,
    LongDateTime,
    ShortDateTime,
    Date,
    CondensedFullDateTime,
    AppendSuffix,
    ShortDate
}
