using System;
using System.Linq;
using Privobex.Web.Handlers;

namespace Privobex.BuildMaster.Web
{
    public static partial class WUtil
    {
        /// <summary>The URL that runs the method, ending in a query string the caller may add "&amp;name=value" to.</summary>
        public static string CreateDelegate(ProcessRequestDelegate method) => DynamicHttpHandling.GetProcessRequestDelegateUrl(method) + "?";
        public static string CreateDelegate(Delegate method) => DynamicHttpHandling.GetProcessRequestDelegateUrl(method) + "?";

        /// <summary>As <see cref="CreateDelegate(ProcessRequestDelegate)"/>, with the arguments (name, value, name, value, ...) in its query string.</summary>
        public static string CreateDelegateWithArgs(ProcessRequestDelegate method, params string[] namesAndValues) => CreateDelegate(method) + FormatArgs(namesAndValues);
        public static string CreateDelegateWithArgs(Delegate method, params string[] namesAndValues) => CreateDelegate(method) + FormatArgs(namesAndValues);

        private static string FormatArgs(string[] namesAndValues)
        {
            var args = namesAndValues ?? new string[0];
            return string.Join("&", Enumerable.Range(0, args.Length / 2).Select(i => Uri.EscapeDataString(args[2 * i]) + "=" + Uri.EscapeDataString(args[2 * i + 1] ?? string.Empty)));
        }
    }
}
