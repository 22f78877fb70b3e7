using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace LilGit;

/// <summary>
/// Represents a Git user action (author, committer, tagger) with name, email, and timestamp.
/// </summary>
public sealed class GitUserAction : IUtf8SpanParsable<GitUserAction>
{
    /// <summary>
    /// Initializes a new instance of the GitUserAction class.
    /// </summary>
    /// <param name="name">The user's name.</param>
    /// <param name="emailAddress">The user's email address.</param>
    /// <param name="timestamp">The timestamp of the action.</param>
    public GitUserAction(string name, string emailAddress, DateTimeOffset timestamp)
    {
        Name = name;
        EmailAddress = emailAddress;
        Timestamp = timestamp;
    }

    /// <summary>
    /// The user's name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// The user's email address.
    /// </summary>
    public string EmailAddress { get; }

    /// <summary>
    /// The timestamp of the action with timezone offset.
    /// </summary>
    public DateTimeOffset Timestamp { get; }

    /// <summary>
    /// Parses a byte span containing a Git user action.
    /// </summary>
    /// <param name="utf8Text">The UTF-8 encoded byte span to parse.</param>
    /// <param name="provider">An object that provides culture-specific formatting information (not used in this implementation).</param>
    /// <returns>A GitUserAction instance.</returns>
    /// <exception cref="FormatException">Thrown when the byte span cannot be parsed as a valid GitUserAction.</exception>
    public static GitUserAction Parse(ReadOnlySpan<byte> utf8Text, IFormatProvider? provider = null)
    {
        if (!TryParse(utf8Text, provider, out var result))
            throw new FormatException();
        return result;
    }


    /// <summary>
    /// Tries to parse a byte span containing a Git user action.
    /// </summary>
    /// <param name="utf8Text">The UTF-8 encoded byte span to parse.</param>
    /// <param name="provider">An object that provides culture-specific formatting information (not used in this implementation).</param>
    /// <param name="result">When this method returns, contains the GitUserAction instance if parsing succeeded, or <see langword="null"/> if parsing failed.</param>
    /// <returns><see langword="true"/> if parsing succeeded; otherwise, <see langword="false"/>.</returns>
    public static bool TryParse(ReadOnlySpan<byte> utf8Text, IFormatProvider? provider, [MaybeNullWhen(false)] out GitUserAction result)
    {
        result = null;
        // Uses the last '<' and '>' so a name that itself contains angle brackets still leaves the
        // email as the final bracketed part.
        int gtIndex = utf8Text.LastIndexOf((byte)'>');
        if (gtIndex < 0)
            return false;
        int ltIndex = utf8Text.LastIndexOf((byte)'<');
        if (ltIndex < 0 || ltIndex > gtIndex)
            return false;
        // The name is everything before '<'; the email is taken between the brackets without
        // trimming.
        var name = utf8Text[..ltIndex].Trim((byte)' ');
        var email = utf8Text[(ltIndex + 1)..gtIndex];
        var rest = utf8Text[(gtIndex + 1)..].Trim((byte)' ');
        int spaceIndex = rest.IndexOf((byte)' ');
        ReadOnlySpan<byte> timestampBytes, timezoneBytes;
        // A missing timezone is accepted and treated as UTC.
        if (spaceIndex < 0)
        {
            timestampBytes = rest;
            timezoneBytes = default;
        }
        else
        {
            timestampBytes = rest[..spaceIndex];
            timezoneBytes = rest[(spaceIndex + 1)..].Trim((byte)' ');
        }
        if (!long.TryParse(timestampBytes, out long seconds))
            return false;
        TimeSpan offset = default;
        if (!timezoneBytes.IsEmpty)
        {
            if (!int.TryParse(timezoneBytes, out int tz))
                return false;
            // Git writes the zone as signed HHMM, e.g. -0130 parses to -130, giving -1 hour and
            // -30 minutes, and both parts keep the sign.
            int tzHours = tz / 100;
            int tzMinutes = tz % 100;
            offset = new TimeSpan(tzHours, tzMinutes, 0);
        }
        result = new GitUserAction(
            Encoding.UTF8.GetString(name),
            Encoding.UTF8.GetString(email),
            DateTimeOffset.FromUnixTimeSeconds(seconds).ToOffset(offset));
        return true;
    }

    /// <summary>
    /// Returns a string representation of the GitUserAction.
    /// </summary>
    /// <returns>A string that represents the current GitUserAction.</returns>
    public override string ToString()
    {
        // Rebuilds HHMM from the absolute hours and minutes, with the sign added separately, e.g.
        // -1:30 gives "-0130".
        int offset = Math.Abs(Timestamp.Offset.Hours * 100) + Math.Abs(Timestamp.Offset.Minutes);
        var sign = Timestamp.Offset >= TimeSpan.Zero ? '+' : '-';
        return $"{Name} <{EmailAddress}> {Timestamp.ToUnixTimeSeconds()} {sign}{offset:D4}";
    }
}
