using System.Security.Cryptography.X509Certificates;

namespace Privobex;

/// <summary>Members of newer .NET that this part calls and net48 lacks.</summary>
internal static class Polyfills
{
    extension(OperatingSystem)
    {
        public static bool IsLinux() => Environment.OSVersion.Platform == PlatformID.Unix && File.Exists("/proc/version");
    }

    extension(ArgumentNullException)
    {
        public static void ThrowIfNull(object argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
        }
    }

    public static string[] Split(this string s, string separator, StringSplitOptions options) => s.Split([separator], options);
    public static bool EndsWith(this string s, char value) => s.Length > 0 && s[s.Length - 1] == value;
    public static Task<Stream> ReadAsStreamAsync(this System.Net.Http.HttpContent content, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return content.ReadAsStreamAsync();
    }

    extension(ArgumentException)
    {
        public static void ThrowIfNullOrEmpty(string argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
            if (argument.Length == 0)
                throw new ArgumentException("The value cannot be an empty string.", paramName);
        }
    }

    extension(System.Security.Cryptography.RandomNumberGenerator)
    {
        public static byte[] GetBytes(int count)
        {
            var bytes = new byte[count];
            using var rng = System.Security.Cryptography.RandomNumberGenerator.Create();
            rng.GetBytes(bytes);
            return bytes;
        }
    }

    public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;
    public static TValue GetValueOrDefault<TKey, TValue>(this SortedList<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;
    public static TValue GetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key) => dictionary.TryGetValue(key, out var value) ? value : default;

    extension(System.Net.Http.HttpClient)
    {
        // On net48 an HttpClientHandler without its own proxy goes through WebRequest.DefaultWebProxy.
        public static System.Net.IWebProxy DefaultProxy
        {
            get => System.Net.WebRequest.DefaultWebProxy;
            set => System.Net.WebRequest.DefaultWebProxy = value ?? throw new ArgumentNullException(nameof(value));
        }
    }

    extension(System.Xml.Linq.XDocument)
    {
        public static Task<System.Xml.Linq.XDocument> LoadAsync(Stream stream, System.Xml.Linq.LoadOptions options, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(System.Xml.Linq.XDocument.Load(stream, options));
        }
    }

    extension(ValueTask)
    {
        public static ValueTask<TResult> FromResult<TResult>(TResult result) => new(result);
    }

    public static ValueTask DisposeAsync(this System.Data.Common.DbCommand command)
    {
        command.Dispose();
        return default;
    }
    public static ValueTask DisposeAsync(this System.Data.Common.DbDataReader reader)
    {
        reader.Dispose();
        return default;
    }
    public static Task CommitAsync(this System.Data.Common.DbTransaction transaction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        transaction.Commit();
        return Task.CompletedTask;
    }
    public static Task RollbackAsync(this System.Data.Common.DbTransaction transaction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        transaction.Rollback();
        return Task.CompletedTask;
    }
    public static void Write(this Stream stream, byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
    public static void ReadExactly(this Stream stream, byte[] buffer)
    {
        int offset = 0;
        while (offset < buffer.Length)
        {
            int read = stream.Read(buffer, offset, buffer.Length - offset);
            if (read <= 0)
                throw new EndOfStreamException();
            offset += read;
        }
    }
    public static IEnumerable<TSource> ExceptBy<TSource, TKey>(this IEnumerable<TSource> first, IEnumerable<TKey> second, Func<TSource, TKey> keySelector)
    {
        var seen = new HashSet<TKey>(second);
        foreach (var item in first)
        {
            if (seen.Add(keySelector(item)))
                yield return item;
        }
    }

    extension(string)
    {
        public static string Join(char separator, IEnumerable<string> values) => string.Join(separator.ToString(), values);
    }

    extension(System.Security.Cryptography.SHA256)
    {
        public static byte[] HashData(byte[] source)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            return sha.ComputeHash(source);
        }
        public static byte[] HashData(Stream source)
        {
            using var sha = System.Security.Cryptography.SHA256.Create();
            return sha.ComputeHash(source);
        }
    }

    public static Task WaitForExitAsync(this System.Diagnostics.Process process, CancellationToken cancellationToken = default)
    {
        var exited = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        process.EnableRaisingEvents = true;
        process.Exited += (_, _) => exited.TrySetResult(true);
        if (process.HasExited)
            exited.TrySetResult(true);
        var registration = cancellationToken.Register(() => exited.TrySetCanceled(cancellationToken));
        return exited.Task.ContinueWith(t => { registration.Dispose(); process.WaitForExit(); return t; }, TaskScheduler.Default).Unwrap();
    }
    public static async Task<string> ReadLineAsync(this TextReader reader, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var read = reader.ReadLineAsync();
        var canceled = new TaskCompletionSource<bool>();
        using (cancellationToken.Register(() => canceled.TrySetCanceled(cancellationToken)))
        {
            if (await Task.WhenAny(read, canceled.Task).ConfigureAwait(false) != read)
                cancellationToken.ThrowIfCancellationRequested();
        }
        return await read.ConfigureAwait(false);
    }

    extension(Type type)
    {
        public bool IsAssignableTo(Type targetType) => targetType?.IsAssignableFrom(type) ?? false;
    }

    extension(X509Certificate2)
    {
        // net48 has no PEM key import: a PEM certificate can't be loaded there (callers fall back as on any load failure).
        public static X509Certificate2 CreateFromPemFile(string certPemFilePath, string keyPemFilePath) =>
            throw new PlatformNotSupportedException("PEM certificates with a key file need a newer .NET; use a PFX file.");

        public static X509Certificate2 CreateFromEncryptedPemFile(string certPemFilePath, ReadOnlySpan<char> password, string keyPemFilePath) =>
            throw new PlatformNotSupportedException("PEM certificates with a key file need a newer .NET; use a PFX file.");
    }
    extension(StringSplitOptions)
    {
        // The value newer .NET gives this flag.
        public static StringSplitOptions TrimEntries => (StringSplitOptions)2;
    }
    public static string[] Split(this string s, char separator, StringSplitOptions options) => s.Split(separator, int.MaxValue, options);
    public static string[] Split(this string s, char separator, int count, StringSplitOptions options)
    {
        var trim = ((int)options & 2) != 0;
        var remove = (options & StringSplitOptions.RemoveEmptyEntries) != 0;
        var parts = s.Split([separator], count, trim ? StringSplitOptions.None : options);
        if (!trim)
            return parts;
        var trimmed = parts.Select(p => p.Trim());
        return (remove ? trimmed.Where(p => p.Length > 0) : trimmed).ToArray();
    }
}

/// <summary>The date part of a <see cref="DateTime"/>, as newer .NET has it.</summary>
internal readonly struct DateOnly
{
    private readonly DateTime date;
    private DateOnly(DateTime date) => this.date = date.Date;
    public static DateOnly FromDateTime(DateTime dateTime) => new(dateTime);
    public DateOnly AddDays(int value) => new(this.date.AddDays(value));
    public DateTime ToDateTime(TimeOnly time) => DateTime.SpecifyKind(this.date + time.ToTimeSpan(), DateTimeKind.Unspecified);
}

/// <summary>A time of day, as newer .NET has it.</summary>
internal readonly struct TimeOnly
{
    private readonly TimeSpan time;
    private TimeOnly(TimeSpan time) => this.time = time;
    public static TimeOnly MinValue => default;
    public TimeSpan ToTimeSpan() => this.time;
}

/// <summary>ArgumentNullException.ThrowIfNullOrEmpty as callers spell it (a class of its own: the
/// lowered method would clash with ArgumentException's).</summary>
internal static class ArgumentNullExceptionPolyfills
{
    extension(ArgumentNullException)
    {
        public static void ThrowIfNullOrEmpty(string argument, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(argument))] string paramName = null)
            => ArgumentException.ThrowIfNullOrEmpty(argument, paramName);
    }
}
