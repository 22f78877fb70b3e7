/*
 * Gives typed read and write access to configuration values stored in the database. By default a
 * key is the name of the calling member, and it is prefixed with a scope built from the name of
 * TConfig and the types that contain it. Reads look up a case-insensitive dictionary of every
 * configuration row, cached for two minutes. Writes go straight to the database and are followed
 * by a cache invalidation. The self-referencing constraint gives each derived config type its own
 * static scope.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Privobex.BuildMaster.Data;

#nullable enable

namespace Privobex.BuildMaster;

public abstract class BuildMasterConfig<TConfig>
    where TConfig : BuildMasterConfig<TConfig>
{
    internal BuildMasterConfig() { }

    /// <summary>
    /// The scope is computed once for each closed generic type. With PublicationOnly, threads
    /// racing on first use may each run BuildScope, but only one result is kept.
    /// </summary>
    private static readonly Lazy<string?> rootScope = new Lazy<string?>(BuildScope, LazyThreadSafetyMode.PublicationOnly);

    protected static string? ReadPath([CallerMemberName] string? key = null) => ReadValue(key);

    protected static string? ReadValue([CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        return ReadFullyQualifiedValue(scopedKey);
    }

    protected static string[]? ReadArray([CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        var value = ReadFullyQualifiedValue(scopedKey);
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // For example, " a, ,b " yields ["a","b"]. If every entry is blank, null is returned
        // rather than an empty array.
        var array = value.Trim().Split(',').Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s)).ToArray();
        if (array.Length == 0)
            return null;

        return array;
    }

    /// <summary>
    /// A null or empty array stores null. Otherwise the entries are trimmed, the blank ones
    /// dropped, and the rest joined with ", ". If every entry is blank, the joined string is empty
    /// and NullIf turns it into null.
    /// </summary>
    protected static void WriteArray(string[]? value, [CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        if (value == null || value.Length == 0)
            WriteValue((string?)null, key);
        else
            WriteValue(AH.NullIf(string.Join(", ", value.Select(s => s.Trim()).Where(s => !string.IsNullOrEmpty(s))), string.Empty), key);
    }

    protected static void WriteValue(string? value, [CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        WriteFullyQualifiedValue(scopedKey, value);
    }

    protected static bool? ReadBoolean([CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        var value = ReadFullyQualifiedValue(scopedKey);
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // bool.TryParse accepts "true" or "false" in any case. Other text falls back to
        // YNIndicator, and text neither can parse reads as null.
        if (bool.TryParse(value.Trim(), out var b))
            return b;

        var yn = Privobex.Data.YNIndicator.TryParse(value.Trim());
        if (yn == null)
            return null;

        return (bool)yn.Value;
    }
    protected static void WriteValue(bool? value, [CallerMemberName] string? key = null)
    {
        DefaultWriteValue(GetFullyQualifiedKey(key), value);
    }

    protected static DateTime? ReadDateTime([CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        var value = ReadFullyQualifiedValue(scopedKey);
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Text with no offset is taken as UTC, and the result is converted to UTC.
        if (DateTime.TryParse(value.Trim(), null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out var dateValue))
            return dateValue;

        return null;
    }
    protected static void WriteValue(DateTime? value, [CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        // Null is stored as an empty string, which the read methods treat as missing. Values are
        // written in the round-trip "o" format, which ReadDateTime parses back.
        WriteFullyQualifiedValue(scopedKey, value == null ? string.Empty : value.Value.ToString("o"));
    }

    protected static int? ReadInt32([CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        var value = ReadFullyQualifiedValue(scopedKey);
        if (string.IsNullOrWhiteSpace(value))
            return null;

        if (int.TryParse(value.Trim(), out int intValue))
            return intValue;

        return null;
    }
    protected static void WriteValue(int? value, [CallerMemberName] string? key = null)
    {
        DefaultWriteValue(GetFullyQualifiedKey(key), value);
    }

    protected static Version? ReadVersion([CallerMemberName] string? key = null)
    {
        var scopedKey = GetFullyQualifiedKey(key);
        var value = ReadFullyQualifiedValue(scopedKey);
        if (string.IsNullOrWhiteSpace(value))
            return null;

        // Unlike the other readers, this one does not trim the text. A parse failure leaves
        // version null.
        Version.TryParse(value, out var version);
        return version;
    }
    protected static void WriteValue(Version? value, [CallerMemberName] string? key = null)
    {
        DefaultWriteValue(GetFullyQualifiedKey(key), value);
    }


    /// <summary>
    /// Null becomes an empty string; any other value is stored through ToString. A bool, for
    /// example, is stored as "True", which ReadBoolean parses back.
    /// </summary>
    private static void DefaultWriteValue<TValue>(string? scopedKey, TValue value) => WriteFullyQualifiedValue(scopedKey, value == null ? string.Empty : value.ToString());

    private static string? GetFullyQualifiedKey(string? key)
    {
        // An empty scope leaves the key bare; otherwise the key becomes "Scope.Key", for example
        // "Smtp.Host".
        var rootScope = BuildMasterConfig<TConfig>.rootScope.Value;
        if (!string.IsNullOrEmpty(rootScope))
            return rootScope + "." + key;
        else
            return key;
    }

    /// <summary>
    /// A key with no row gives null.
    /// </summary>
    private static string? ReadFullyQualifiedValue(string? scopedKey) => InternalConfig.Cache.Value.GetValueOrDefault(scopedKey);

    private static void WriteFullyQualifiedValue(string? scopedKey, string? value)
    {
        // The invalidation runs after the write, so any reload it causes already sees the new
        // value.
        DB.Configuration_SetValue(scopedKey, value);
        BuildMasterConfig.InvalidateCache();
    }

    private static string? BuildScope()
    {
        // The non-generic BuildMasterConfig has no prefix, and a top-level type uses its own name.
        if (typeof(TConfig) == typeof(BuildMasterConfig))
            return string.Empty;

        if (!typeof(TConfig).IsNested)
            return typeof(TConfig).Name;

        var names = new System.Collections.Generic.List<string>();
        var type = typeof(TConfig);
        // The walk goes outward through the declaring types, stopping at BuildMasterConfig or at
        // the outermost type. For example, B nested in A nested in BuildMasterConfig collects [B,
        // A], which is reversed to "A.B".
        while (type != null && type != typeof(BuildMasterConfig))
        {
            names.Add(type.Name);
            type = type.IsNested ? type.DeclaringType : null;
        }

        names.Reverse();
        return string.Join(".", names);
    }
}

internal static class InternalConfig
{
    /// <summary>
    /// Keys are compared ignoring case, so a differently cased key finds the same row. Two rows
    /// whose names differ only by case make ToDictionary throw.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, string?> ReadConfigValues() => DB.Configuration_GetConfiguration().ToDictionary(v => v.Key_Name, v => v.Value_Text, StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Holds the full configuration dictionary built by ReadConfigValues, with a two-minute period.
    /// </summary>
    public static readonly LazyCached<System.Collections.Generic.Dictionary<string, string?>> Cache = new(ReadConfigValues, TimeSpan.FromMinutes(2));
}
