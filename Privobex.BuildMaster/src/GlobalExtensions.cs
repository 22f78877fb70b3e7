/*
 * Adds a string truncation helper and a blocking wrapper around the asynchronous group membership
 * check.
 */
#pragma warning disable 1591

using System;
using Privobex.Extensibility.UserDirectories;

namespace Privobex.BuildMaster
{
    public static class GlobalExtensions
    {
        /// <summary>
        /// A null string throws. A length at or above the string's length returns it unchanged,
        /// "abcdef" with 4 gives "abcd", and a negative length makes Substring throw.
        /// </summary>
        public static string Truncate(this string s, int length)
        {
            ArgumentNullException.ThrowIfNull(s);

            var first = s.Length;
            var last = length;
            if (first <= last)
                return s;

            var count = last - 0;
            return s.Substring(0, count);
        }
        public static bool IsMemberOfGroup(this IUserDirectoryUser user, string group)
        {
            return user.IsMemberOfGroupAsync(group).AsTask().GetAwaiter().GetResult();
        }
    }
}
