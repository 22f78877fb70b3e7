using System.Collections.Frozen;
using System.Reflection;
using Privobex.Configuration;

namespace Privobex.BuildMaster
{
    // Reading and writing through the source a [ConfigTable] names: its static GetValues() and
    // SetValue(key, value).
    internal static partial class ConfigValues
    {
        private static FrozenDictionary<string, string> ReadValues<TSource>() where TSource : IConfigTableSource
        {
            var method = typeof(TSource).GetMethod("GetValues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, Type.EmptyTypes, null)
                ?? throw new InvalidOperationException(typeof(TSource).FullName + " has no static GetValues().");
            return (FrozenDictionary<string, string>)method.Invoke(null, null);
        }
        private static void WriteValue<TSource>(string key, string value) where TSource : IConfigTableSource
        {
            var method = typeof(TSource).GetMethod("SetValue", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, [typeof(string), typeof(string)], null)
                ?? throw new InvalidOperationException(typeof(TSource).FullName + " has no static SetValue(string, string).");
            method.Invoke(null, [key, value]);
            InvalidateCache();
        }
    }
}
