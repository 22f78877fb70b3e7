// net48 lacks these members of later runtimes; this assembly's files call them.
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Privobex.Agents;

internal static class Polyfills
{
    extension(ArgumentNullException)
    {
        public static void ThrowIfNull(object argument, string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
        }
    }
    extension(ArgumentException)
    {
        public static void ThrowIfNullOrEmpty(string argument, string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
            if (argument.Length == 0)
                throw new ArgumentException("The value cannot be an empty string.", paramName);
        }
    }
    extension(string)
    {
        public static string Join(char separator, IEnumerable<string> values) => string.Join(separator.ToString(), values);
    }

    public static bool EndsWith(this string s, char c) => s.Length > 0 && s[s.Length - 1] == c;
    public static string Replace(this string s, string oldValue, string newValue, StringComparison comparison)
    {
        if (comparison != StringComparison.Ordinal)
            throw new NotSupportedException();
        return s.Replace(oldValue, newValue);
    }
    public static bool Remove<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, out TValue value)
    {
        if (dictionary.TryGetValue(key, out value))
            return dictionary.Remove(key);
        return false;
    }
    public static TValue GetValueOrDefault<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        => dictionary.TryGetValue(key, out var value) ? value : default;
    public static bool TryWriteBytes(this Guid guid, Span<byte> destination)
    {
        if (destination.Length < 16)
            return false;
        guid.ToByteArray().CopyTo(destination);
        return true;
    }

    public static void Write(this Stream stream, ReadOnlySpan<byte> buffer)
    {
        var array = buffer.ToArray();
        stream.Write(array, 0, array.Length);
    }
    public static async ValueTask<int> ReadAsync(this Stream stream, Memory<byte> buffer, CancellationToken cancellationToken = default)
    {
        var array = ArrayPool<byte>.Shared.Rent(buffer.Length);
        try
        {
            int read = await stream.ReadAsync(array, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
            array.AsSpan(0, read).CopyTo(buffer.Span);
            return read;
        }
        finally
        {
            ArrayPool<byte>.Shared.Return(array);
        }
    }
    public static async ValueTask WriteAsync(this Stream stream, ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
    {
        var array = buffer.ToArray();
        await stream.WriteAsync(array, 0, array.Length, cancellationToken).ConfigureAwait(false);
    }
    public static async ValueTask<int> ReadAtLeastAsync(this Stream stream, Memory<byte> buffer, int minimumBytes, bool throwOnEndOfStream = true, CancellationToken cancellationToken = default)
    {
        int total = 0;
        while (total < minimumBytes)
        {
            int read = await stream.ReadAsync(buffer.Slice(total), cancellationToken).ConfigureAwait(false);
            if (read == 0)
            {
                if (throwOnEndOfStream)
                    throw new EndOfStreamException();
                break;
            }
            total += read;
        }
        return total;
    }
    public static ValueTask DisposeAsync(this Stream stream)
    {
        stream.Dispose();
        return default;
    }
    public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default)
    {
        // WaitForExit, not the Exited event: under Mono the exit code can still read 259 (still
        // active) when Exited is raised.
        var wait = Task.Factory.StartNew(process.WaitForExit, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        wait.ContinueWith(_ => tcs.TrySetResult(null), TaskScheduler.Default);
        cancellationToken.Register(() => tcs.TrySetCanceled());
        return tcs.Task;
    }
}
