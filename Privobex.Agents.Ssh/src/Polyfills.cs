// net48 lacks these members of later runtimes; this assembly's files call them.
using System.Runtime.InteropServices;

namespace Privobex.Agents.Ssh;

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
        public static void ThrowIfNullOrWhiteSpace(string argument, string paramName = null)
        {
            if (argument == null)
                throw new ArgumentNullException(paramName);
            if (string.IsNullOrWhiteSpace(argument))
                throw new ArgumentException("The value cannot be empty or white space.", paramName);
        }
    }
    extension(ArgumentOutOfRangeException)
    {
        public static void ThrowIfNegative(long value, string paramName = null)
        {
            if (value < 0)
                throw new ArgumentOutOfRangeException(paramName);
        }
        public static void ThrowIfNegativeOrZero(long value, string paramName = null)
        {
            if (value <= 0)
                throw new ArgumentOutOfRangeException(paramName);
        }
        public static void ThrowIfGreaterThan(long value, long other, string paramName = null)
        {
            if (value > other)
                throw new ArgumentOutOfRangeException(paramName);
        }
    }
    extension(ObjectDisposedException)
    {
        public static void ThrowIf(bool condition, object instance)
        {
            if (condition)
                throw new ObjectDisposedException(instance?.GetType().FullName);
        }
    }
    extension(OperatingSystem)
    {
        public static bool IsLinux() => RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
    }
    extension(nint)
    {
        public static nint Add(nint pointer, int offset) => pointer + offset;
    }
    extension(int)
    {
        public static bool TryParse(ReadOnlySpan<char> s, out int result) => int.TryParse(s.ToString(), out result);
    }

    public static unsafe void* ToPointer(this nint pointer) => (void*)pointer;
    public static bool EndsWith(this string s, char c) => s.Length > 0 && s[s.Length - 1] == c;
    public static Task WaitAsync(this Task task, CancellationToken cancellationToken)
    {
        if (!cancellationToken.CanBeCanceled || task.IsCompleted)
            return task;
        return WaitCoreAsync(task, cancellationToken);
    }

    private static async Task WaitCoreAsync(Task task, CancellationToken cancellationToken)
    {
        var cancelled = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        using (cancellationToken.Register(() => cancelled.TrySetCanceled(cancellationToken)))
            await (await Task.WhenAny(task, cancelled.Task).ConfigureAwait(false)).ConfigureAwait(false);
    }
}
