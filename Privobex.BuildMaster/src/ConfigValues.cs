/*
 * Reads configuration from ConfigSource into a frozen dictionary held by a LazyCached with a
 * two-minute span. Missing keys read as null. SetValue writes null as an empty string and does not
 * touch the cache; InvalidateCache discards the cached dictionary.
 */
namespace Privobex.BuildMaster
{
    internal static partial class ConfigValues
    {
        private static readonly LazyCached<System.Collections.Frozen.FrozenDictionary<string, string>> values = new(ReadValues<Privobex.BuildMaster.Configuration.ConfigSource>, TimeSpan.FromMinutes(2));
        public static string? GetValue(string key) => values.Value.TryGetValue(key, out var value) ? value : null;
        public static void SetValue(string key, string? value) => WriteValue<Privobex.BuildMaster.Configuration.ConfigSource>(key, value ?? string.Empty);
        public static void InvalidateCache() => values.Invalidate();
    }
}
