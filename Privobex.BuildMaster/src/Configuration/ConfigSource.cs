/*
 * Loads every configuration row from the database into a read-only dictionary whose names match
 * without regard to case, and writes one value back through DB.
 */
using System;
using System.Collections.Frozen;
using Privobex.BuildMaster.Data;
using Privobex.Configuration;

namespace Privobex.BuildMaster.Configuration;

internal class ConfigSource : IConfigTableSource
{
    /// <summary>
    /// Names that differ only in case collide under the case-insensitive comparer.
    /// </summary>
    public static FrozenDictionary<string, string> GetValues() => DB.Context.Default.Configuration_GetConfiguration().ToFrozenDictionary(c => c.Key_Name, c => c.Value_Text, StringComparer.OrdinalIgnoreCase);
    public static void SetValue(string key, string value) => DB.Configuration_SetValue(key, value);
}
