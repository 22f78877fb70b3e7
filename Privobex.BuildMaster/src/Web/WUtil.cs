using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;

namespace Privobex.BuildMaster.Web
{
    /// <summary>
    /// Formatting and URL helpers the web pages and the descriptions they show share: dates stored
    /// in UTC written in the user's time zone, encoded text, local-URL checks.
    /// </summary>
    public static partial class WUtil
    {
        /// <summary>The date, stored in UTC, in the user's time zone (their preference, else the server's); null gives null.</summary>
        public static string FormatUtcDateTime(this DateTime? utcDate, DateTimeFormat format = DateTimeFormat.Full)
        {
            if (utcDate == null)
                return null;

            var date = utcDate.Value;
            var zone = Users.UserConfig.TimeZone ?? TimeZoneInfo.Local;
            var local = TimeZoneInfo.ConvertTime(date.Kind == DateTimeKind.Local ? date : DateTime.SpecifyKind(date, DateTimeKind.Utc), zone);
            var culture = CultureInfo.CurrentCulture;
            switch (format)
            {
                case DateTimeFormat.Short:
                case DateTimeFormat.DateAndTime:
                case DateTimeFormat.AbsoluteDateTime:
                case DateTimeFormat.DateTime:
                case DateTimeFormat.ShortDateTime:
                case DateTimeFormat.CondensedFullDateTime:
                    return local.ToString("g", culture);
                case DateTimeFormat.FullDateAndFullTime:
                case DateTimeFormat.Long:
                case DateTimeFormat.LongDateTime:
                    return local.ToString("F", culture);
                case DateTimeFormat.DateOnly:
                case DateTimeFormat.Date:
                case DateTimeFormat.ShortDate:
                    return local.ToString("d", culture);
                case DateTimeFormat.DateTime24Short:
                    return local.ToString("yyyy-MM-dd HH:mm", culture);
                case DateTimeFormat.R:
                    return DateTime.SpecifyKind(date, DateTimeKind.Utc).ToString("R", CultureInfo.InvariantCulture);
                case DateTimeFormat.ISO8601:
                    return local.ToString("s", CultureInfo.InvariantCulture);
                case DateTimeFormat.Relative:
                case DateTimeFormat.FriendlyPhrase:
                case DateTimeFormat.Friendly:
                case DateTimeFormat.AppendSuffix:
                    // today's times show the time alone; other days the date as well
                    return local.Date == TimeZoneInfo.ConvertTime(DateTime.UtcNow, zone).Date ? local.ToString("t", culture) : local.ToString("g", culture);
                default:
                    return local.ToString("G", culture);
            }
        }

        /// <summary>"user on date", the usual way a page says who did something and when.</summary>
        public static string FormatFriendlyUserActionTime(string userName, DateTime? utcDate, DateTimeFormat format = DateTimeFormat.Full)
        {
            var date = FormatUtcDateTime(utcDate, format);
            if (string.IsNullOrEmpty(userName))
                return date;
            if (date == null)
                return "by " + userName;

            return "by " + userName + " on " + date;
        }

        public static string HtmlEncode(object value) => HttpUtility.HtmlEncode(value?.ToString() ?? string.Empty);
        public static string UrlEncode(string value) => HttpUtility.UrlEncode(value ?? string.Empty);

        /// <summary>True for a URL within this site: a path starting with a single '/' (not "//" or "/\").</summary>
        public static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url[0] != '/')
                return false;

            return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
        }

        /// <summary>Black or white, whichever reads better on the given background color (#rgb or #rrggbb).</summary>
        public static string GetContrastingTextColor(string backgroundColor)
        {
            var hex = (backgroundColor ?? string.Empty).Trim().TrimStart('#');
            if (hex.Length == 3)
                hex = string.Concat(hex[0], hex[0], hex[1], hex[1], hex[2], hex[2]);
            if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
                return "#000000";

            int r = (rgb >> 16) & 0xff, g = (rgb >> 8) & 0xff, b = rgb & 0xff;
            // perceived brightness (ITU-R BT.601 weights)
            return (r * 299 + g * 587 + b * 114) / 1000 >= 128 ? "#000000" : "#ffffff";
        }

        /// <summary>The text made fit for an HTML id: every character but letters, digits, '-' and '_' becomes '_'.</summary>
        public static string GetHtmlId(string text) => Regex.Replace(text ?? string.Empty, "[^A-Za-z0-9_-]", "_");

        /// <summary>Redirects the current request to a path of this web application.</summary>
        public static void RedirectWithinApp(string path)
        {
            var context = HttpContext.Current ?? throw new InvalidOperationException("There is no current request.");
            context.Response.Redirect(VirtualPathUtility.ToAbsolute("~/" + (path ?? string.Empty).TrimStart('/', '~')), true);
        }

        public static class Authentication
        {
            private const string ItemKey = "Privobex.BuildMaster.Web.WUtil.Authentication.Integrated";

            /// <summary>Whether the current request's user was signed in by integrated (Windows) authentication.</summary>
            public static bool IsAuthenticatedUsingIntegratedAuthentication
            {
                get => HttpContext.Current?.Items[ItemKey] is true;
                set
                {
                    var context = HttpContext.Current ?? throw new InvalidOperationException("There is no current request.");
                    context.Items[ItemKey] = value;
                }
            }
        }
    }
}
