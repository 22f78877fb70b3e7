namespace Privobex.BuildMaster.Web
{
    public static partial class WUtil
    {
        /// <summary>
        /// A few words for a cron expression (seconds, minutes, hours, day of month, month, day of week):
        /// "every N minutes", "hourly", "daily", "weekly", "monthly", else "custom".
        /// </summary>
        public static string CategorizeCronExpression(string cronExpression)
        {
            var f = (cronExpression ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (f.Length < 6)
                return "custom";

            static bool Any(string s) => s == "*" || s == "?";
            static bool Fixed(string s) => int.TryParse(s, out _);

            if (Any(f[3]) && Any(f[4]) && Any(f[5]))
            {
                if (Any(f[2]) && f[1].StartsWith("0/", StringComparison.Ordinal) && int.TryParse(f[1].Substring(2), out int minutes))
                    return minutes == 1 ? "every minute" : $"every {minutes} minutes";
                if (Any(f[2]) && Fixed(f[1]))
                    return "hourly";
                if (Fixed(f[2]) && Fixed(f[1]))
                    return "daily";
            }
            else if (Fixed(f[1]) && Fixed(f[2]) && Any(f[4]))
            {
                if (Any(f[3]) && !Any(f[5]))
                    return "weekly";
                if (Fixed(f[3]) && Any(f[5]))
                    return "monthly";
            }

            return "custom";
        }
    }
}
