/*
 * Reads and writes per-user settings for the signed-in web user. Each property passes its own name
 * as the settings key through CallerMemberName. Reads use a per-user dictionary kept in the HTTP
 * context cache for five minutes. A write saves one value to the database and drops that user's
 * cache entry, so the next read reloads it. With no request context, an unavailable or anonymous
 * user, or an empty user name, reads see an empty dictionary and writes do nothing.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Web.Security;
using Privobex.Web;

namespace Privobex.BuildMaster.Users
{
    public static class UserConfig
    {
        /// <summary>
        /// The user name is appended to this prefix, giving one cache entry per user.
        /// </summary>
        private const string RootCacheKey = "CurrentUserConfig:";

        /// <summary>
        /// The key defaults to the calling property's name, for example "ShortDateFormat"; a
        /// missing key reads as null.
        /// </summary>
        private static string? ReadValue([CallerMemberName] string? key = null)
        {
            GetUserConfig().TryGetValue(key!, out var value);
            return value;
        }
        private static void WriteValue(string? value, [CallerMemberName] string? key = null)
        {
            if (AhHttpContext.Current is not { } context || !WebUserContext.IsAvailable || WebUserContext.IsAnonymous)
                return;

            var userName = WebUserContext.UserInfo?.Name;
            if (string.IsNullOrEmpty(userName))
                return;

            // Removing the cache entry after the write makes the next read reload the whole
            // dictionary, including this value.
            Data.DB.UserConfiguration_SetValue(userName, key, value);
            context.Cache.Remove(RootCacheKey + userName);
        }
        private static bool? ReadBoolean([CallerMemberName] string? key = null)
        {
            // A missing value, or one that is not "True" or "False" in any case, reads as null so
            // callers can supply a default.
            return bool.TryParse(ReadValue(key), out var value) ? value : null;
        }
        private static void WriteValue(bool value, [CallerMemberName] string? key = null)
        {
            // bool.ToString writes "True" or "False", which ReadBoolean parses back.
            WriteValue(value.ToString(), key);
        }
        private static ImmutableDictionary<string, string> GetUserConfig()
        {
            if (AhHttpContext.Current is not { } context || !WebUserContext.IsAvailable || WebUserContext.IsAnonymous)
                return ImmutableDictionary<string, string>.Empty;

            var userName = WebUserContext.UserInfo?.Name;
            if (string.IsNullOrEmpty(userName))
                return ImmutableDictionary<string, string>.Empty;

            if (context.Cache.Get(RootCacheKey + userName) is not ImmutableDictionary<string, string> values)
            {
                values = ReadValues(userName);
                // The expiry is absolute, so values changed outside this request can stay stale
                // for up to five minutes.
                context.Cache.Add(RootCacheKey + userName, values, DateTime.UtcNow.AddMinutes(5));
            }
            return values;
        }
        private static ImmutableDictionary<string, string> ReadValues(string userName)
        {
            var values = Data.DB.UserConfiguration_GetUserConfiguration(userName);
            if (values.Count == 0)
                return ImmutableDictionary<string, string>.Empty;

            var dict = ImmutableDictionary<string, string>.Empty.ToBuilder();
            foreach (var config in values)
            {
                // If two rows share a key, the later one overwrites the earlier.
                dict[config.Key_Name] = config.Value_Text!;
            }
            return dict.ToImmutable();
        }

        public static TimeZoneInfo? TimeZone
        {
            get
            {
                var text = ReadValue();
                if (string.IsNullOrWhiteSpace(text))
                    return null;

                // A system time zone id is tried first, then the serialized form; if both fail the
                // setting reads as null instead of throwing.
                try { return TimeZoneInfo.FindSystemTimeZoneById(text!); } catch { }
                try { return TimeZoneInfo.FromSerializedString(text!); } catch { }
                return null;
            }
            set
            {
                if (value == null)
                {
                    WriteValue(null);
                }
                else if (!string.IsNullOrWhiteSpace(value.Id))
                {
                    WriteValue(value.Id);
                }
                else
                {
                    // A zone with no id is stored in serialized form, which the getter's second
                    // attempt reads back.
                    WriteValue(value.ToSerializedString());
                }
            }
        }
        public static string? ShortDateFormat
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        public static string? ShortTimeFormat
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        public static string? LongTimeFormat
        {
            get => ReadValue();
            set => WriteValue(value);
        }
        public static bool DarkMode
        {
            get => ReadBoolean() ?? false;
            set => WriteValue(value);
        }
        public static bool HideDarkModePrompt
        {
            // Anonymous users always get true without any settings being read.
            get => WebUserContext.IsAnonymous || (ReadBoolean() ?? false);
            set => WriteValue(value);
        }
        public static IEnumerable<int> FavoriteApplicationIds
        {
            get
            {
                var ids = ReadValue();
                if (string.IsNullOrEmpty(ids))
                    return [];

                // The value is comma-separated integers; text that does not parse or is not
                // positive is dropped, so "3,x,-1,7" gives 3 and 7.
                return ids.Split(["," ], StringSplitOptions.RemoveEmptyEntries)
                          .Select(a => AH.ParseInt(a) ?? 0)
                          .Where(n => n > 0);
            }
            // Assigning null stores an empty string, which the getter reads as an empty list.
            set => WriteValue(string.Join(",", value ?? []));
        }
    }
}
