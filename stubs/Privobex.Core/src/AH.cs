// Replacement for the maker's core library: only the members this product calls.
using System.Globalization;
using System.IO.Compression;
using Privobex.IO;

namespace Privobex;

/// <summary>Small general helpers.</summary>
public static class AH
{
    public static int? ParseInt(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : null;

    public static DateTime? ParseDate(string s) => DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out var value) ? value : null;

    /// <summary>Parses a string of hex digits (no separators) to bytes; null gives null.</summary>
    public static byte[] ParseHex(string s)
    {
        if (s == null)
            return null;
        s = s.Trim();
        if (s.Length % 2 != 0)
            throw new FormatException("A hex string must have an even number of digits.");
        var bytes = new byte[s.Length / 2];
        for (int i = 0; i < bytes.Length; i++)
            bytes[i] = byte.Parse(s.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return bytes;
    }

    /// <summary>The first argument that is neither null nor empty, or null.</summary>
    public static string CoalesceString(params string[] args)
    {
        if (args == null)
            return null;
        foreach (var s in args)
        {
            if (!string.IsNullOrEmpty(s))
                return s;
        }
        return null;
    }

    public static string CoalesceStr(params object[] args)
    {
        if (args == null)
            return null;
        foreach (var o in args)
        {
            var s = o?.ToString();
            if (!string.IsNullOrEmpty(s))
                return s;
        }
        return null;
    }

    public static string NullIf(string value, string nullValue) => value == nullValue ? null : value;

    public static T? NullIf<T>(T value, T nullValue) where T : struct => EqualityComparer<T>.Default.Equals(value, nullValue) ? null : value;

    public static T? NullIf<T>(T? value, T nullValue) where T : struct => value.HasValue && EqualityComparer<T>.Default.Equals(value.Value, nullValue) ? null : value;

    /// <summary>Concatenates the parts, or gives "" when any part is null or empty.</summary>
    public static string ConcatNE(params object[] args)
    {
        if (args == null)
            return string.Empty;
        foreach (var a in args)
        {
            if (string.IsNullOrEmpty(a?.ToString()))
                return string.Empty;
        }
        return string.Concat(args);
    }

    /// <summary>Byte-wise equality of two arrays; two nulls are equal.</summary>
    public static bool Equals(byte[] a, byte[] b)
    {
        if (ReferenceEquals(a, b))
            return true;
        if (a == null || b == null || a.Length != b.Length)
            return false;
        for (int i = 0; i < a.Length; i++)
        {
            if (a[i] != b[i])
                return false;
        }
        return true;
    }

    public static int GetHashCode(byte[] a)
    {
        if (a == null)
            return 0;
        unchecked
        {
            int h = 17;
            foreach (var b in a)
                h = h * 31 + b;
            return h;
        }
    }

    /// <summary>Decrypts a string held as a SecureString.</summary>
    public static string Unprotect(System.Security.SecureString s)
    {
        if (s == null)
            return null;
        var ptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(s);
        try
        {
            return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
        }
        finally
        {
            System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
        }
    }

    public static System.Security.SecureString CreateSecureString(string s)
    {
        if (s == null)
            return null;
        var secure = new System.Security.SecureString();
        foreach (var c in s)
            secure.AppendChar(c);
        secure.MakeReadOnly();
        return secure;
    }

    /// <summary>The time between two dates in words, e.g. "3 minutes".</summary>
    public static string RelativeDate(DateTime start, DateTime end)
    {
        var span = end - start;
        if (span < TimeSpan.Zero)
            span = span.Negate();
        return FormatTimeSpan(span);
    }

    internal static string FormatTimeSpan(TimeSpan span)
    {
        static string Plural(int n, string unit) => n + " " + unit + (n == 1 ? string.Empty : "s");
        if (span.TotalSeconds < 60)
            return Plural((int)span.TotalSeconds, "second");
        if (span.TotalMinutes < 60)
            return Plural((int)span.TotalMinutes, "minute");
        if (span.TotalHours < 24)
            return Plural((int)span.TotalHours, "hour");
        if (span.TotalDays < 30)
            return Plural((int)span.TotalDays, "day");
        if (span.TotalDays < 365)
            return Plural((int)(span.TotalDays / 30), "month");
        return Plural((int)(span.TotalDays / 365), "year");
    }

    /// <summary>A byte count in the largest unit that keeps it at 1 or more, e.g. "1.5 MB".</summary>
    public static string FormatSize(long size)
    {
        string[] units = ["bytes", "KB", "MB", "GB", "TB", "PB"];
        double value = size;
        int unit = 0;
        while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
        {
            value /= 1024;
            unit++;
        }
        return unit == 0 ? size + " bytes" : value.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[unit];
    }

    public static SwitchBuilder<TKey, TResult> Switch<TKey, TResult>(TKey value) => new(value, EqualityComparer<TKey>.Default);

    public static SwitchBuilder<TKey, TResult> Switch<TKey, TResult>(TKey value, IEqualityComparer<TKey> comparer) => new(value, comparer);

    /// <summary>Extracts a zip file into a directory, creating it as needed.</summary>
    public static void ExtractZip(string sourceFileName, string targetPath, FileCreationOptions options)
    {
        using var zip = ZipFile.OpenRead(sourceFileName);
        ExtractZip(zip, targetPath, options, null);
    }

    internal static void ExtractZip(ZipArchive zip, string targetPath, FileCreationOptions options, Func<ZipArchiveEntry, bool> filter)
    {
        Directory.CreateDirectory(targetPath);
        var root = Path.GetFullPath(targetPath);
        foreach (var entry in zip.Entries)
        {
            if (filter != null && !filter(entry))
                continue;
            var name = entry.FullName.Replace('\\', '/');
            var fullPath = Path.GetFullPath(Path.Combine(root, name.Replace('/', Path.DirectorySeparatorChar)));
            if (!fullPath.StartsWith(root, StringComparison.Ordinal))
                throw new IOException("Zip entry points outside the target directory: " + entry.FullName);

            if (name.EndsWith("/", StringComparison.Ordinal))
            {
                Directory.CreateDirectory(fullPath);
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            if (File.Exists(fullPath))
            {
                if ((options & FileCreationOptions.Overwrite) == 0)
                    throw new IOException("File already exists: " + fullPath);
                var attributes = File.GetAttributes(fullPath);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    if ((options & FileCreationOptions.RemoveReadOnly) == 0)
                        throw new IOException("File is read-only: " + fullPath);
                    File.SetAttributes(fullPath, attributes & ~FileAttributes.ReadOnly);
                }
            }
            entry.ExtractToFile(fullPath, true);
        }
    }

    /// <summary>Compares two sets of items matched by key.</summary>
    public static DiffResult<T> ComputeDiffs<T, TKey>(IEnumerable<T> source, IEnumerable<T> target, Func<T, TKey> keySelector)
        => ComputeDiffs(source, target, keySelector, EqualityComparer<T>.Default);

    public static DiffResult<T> ComputeDiffs<T, TKey>(IEnumerable<T> source, IEnumerable<T> target, Func<T, TKey> keySelector, IEqualityComparer<T> comparer)
    {
        var targetByKey = new Dictionary<TKey, T>();
        foreach (var t in target)
            targetByKey[keySelector(t)] = t;

        var sourceOnly = new List<T>();
        var modified = new List<DiffPair<T>>();
        var unchanged = new List<T>();
        var seen = new HashSet<TKey>();
        foreach (var s in source)
        {
            var key = keySelector(s);
            seen.Add(key);
            if (!targetByKey.TryGetValue(key, out var t))
                sourceOnly.Add(s);
            else if (comparer.Equals(s, t))
                unchanged.Add(s);
            else
                modified.Add(new DiffPair<T>(s, t));
        }

        var targetOnly = targetByKey.Where(p => !seen.Contains(p.Key)).Select(p => p.Value).ToList();
        return new DiffResult<T>(sourceOnly, targetOnly, modified, unchanged);
    }
}
