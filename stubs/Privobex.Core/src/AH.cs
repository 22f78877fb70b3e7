// Replacement for the maker's Privobex.Core library: only the members this product calls.
using System.IO.Compression;
using Privobex.IO;

namespace Privobex;

/// <summary>General helpers.</summary>
public static class AH
{
    /// <summary>Returns null when <paramref name="value"/> equals <paramref name="nullValue"/>; otherwise the value.</summary>
    public static string NullIf(this string value, string nullValue) => value == nullValue ? null : value;

    /// <summary>Returns the first argument that is neither null nor empty.</summary>
    public static string CoalesceString(params string[] values) => values?.FirstOrDefault(v => !string.IsNullOrEmpty(v));

    /// <summary>Compares two byte arrays by content.</summary>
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
    /// <summary>Hash code of a byte array's content.</summary>
    public static int GetHashCode(byte[] data)
    {
        if (data == null)
            return 0;
        unchecked
        {
            int hash = 17;
            foreach (var b in data)
                hash = (hash * 31) + b;
            return hash;
        }
    }

    /// <summary>
    /// Compares two sequences by key: items only in the source, only in the target, and items in
    /// both whose values differ (by Equals).
    /// </summary>
    public static SetDifference<TItem, TItem> ComputeDiffs<TItem, TKey>(IEnumerable<TItem> source, IEnumerable<TItem> target, Func<TItem, TKey> keySelector)
    {
        var targetByKey = new Dictionary<TKey, TItem>();
        foreach (var item in target)
            targetByKey[keySelector(item)] = item;

        var sourceOnly = new List<TItem>();
        var modified = new List<SetDifference<TItem, TItem>.ModifiedItem>();
        var seen = new HashSet<TKey>();
        foreach (var item in source)
        {
            var key = keySelector(item);
            seen.Add(key);
            if (!targetByKey.TryGetValue(key, out var other))
                sourceOnly.Add(item);
            else if (!EqualityComparer<TItem>.Default.Equals(item, other))
                modified.Add(new SetDifference<TItem, TItem>.ModifiedItem(item, other));
        }

        var targetOnly = targetByKey.Where(p => !seen.Contains(p.Key)).Select(p => p.Value).ToList();
        return new SetDifference<TItem, TItem>(sourceOnly, targetOnly, modified);
    }

    /// <summary>Extracts a zip file into a directory.</summary>
    public static void ExtractZip(string fileName, string targetPath, FileCreationOptions options)
    {
        var overwrite = (options & FileCreationOptions.Overwrite) != 0;
        var removeReadOnly = (options & FileCreationOptions.RemoveReadOnly) != 0;
        Directory.CreateDirectory(targetPath);
        var root = Path.GetFullPath(targetPath);
        using var zip = ZipFile.OpenRead(fileName);
        foreach (var entry in zip.Entries)
        {
            var destination = Path.GetFullPath(Path.Combine(root, entry.FullName));
            if (!destination.StartsWith(root, StringComparison.Ordinal))
                throw new IOException("Zip entry " + entry.FullName + " is outside the target directory.");

            if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
            {
                Directory.CreateDirectory(destination);
                continue;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            if (File.Exists(destination))
            {
                if (!overwrite)
                    throw new IOException("File " + destination + " already exists.");
                var attributes = File.GetAttributes(destination);
                if ((attributes & FileAttributes.ReadOnly) != 0 && (removeReadOnly || (options & FileCreationOptions.OverwriteReadOnly) == FileCreationOptions.OverwriteReadOnly))
                    File.SetAttributes(destination, attributes & ~FileAttributes.ReadOnly);
            }
            entry.ExtractToFile(destination, overwrite);
            File.SetLastWriteTimeUtc(destination, entry.LastWriteTime.UtcDateTime);
        }
    }

    /// <summary>Completes when the handle is signaled; cancelled by the token.</summary>
    public static Task AsTask(this WaitHandle handle, CancellationToken cancellationToken)
    {
        var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        var registration = ThreadPool.RegisterWaitForSingleObject(handle, (s, timedOut) => tcs.TrySetResult(null), null, Timeout.Infinite, true);
        var tokenRegistration = cancellationToken.Register(() => tcs.TrySetCanceled());
        tcs.Task.ContinueWith(_ => { registration.Unregister(null); tokenRegistration.Dispose(); }, TaskScheduler.Default);
        return tcs.Task;
    }

    /// <summary>Sets the result on the thread pool, so continuations never run on the caller's thread.</summary>
    public static void QueueTrySetResult<T>(this TaskCompletionSource<T> source, T result) => ThreadPool.QueueUserWorkItem(_ => source.TrySetResult(result));
    public static void QueueTrySetCanceled<T>(this TaskCompletionSource<T> source) => ThreadPool.QueueUserWorkItem(_ => source.TrySetCanceled());
    public static void QueueTrySetException<T>(this TaskCompletionSource<T> source, Exception exception) => ThreadPool.QueueUserWorkItem(_ => source.TrySetException(exception));
}
