// Replacement for the maker's core library: only the members this product calls.
using System.Globalization;

namespace Privobex;

/// <summary>Extension spellings of the <see cref="AH"/> helpers, and task helpers.</summary>
public static class PrivobexExtensions
{
    public static string NullIf(this string value, string nullValue) => AH.NullIf(value, nullValue);

    public static T? NullIf<T>(this T value, T nullValue) where T : struct => AH.NullIf(value, nullValue);

    public static T? NullIf<T>(this T? value, T nullValue) where T : struct => AH.NullIf(value, nullValue);

    public static int? ParseInt(this string s) => AH.ParseInt(s);

    public static int? AsNullableInt(this string s) => AH.ParseInt(s);

    /// <summary>The integer the string holds (surrounding spaces ignored), or null when it holds none.</summary>
    public static int? ParseN(this string s) => AH.ParseInt(s?.Trim());

    /// <summary>True when the value equals one of <paramref name="values"/>.</summary>
    public static bool In<T>(this T value, params T[] values) => values != null && values.Contains(value);

    /// <summary>Null for an empty string, else the string.</summary>
    public static string NullIfEmpty(this string value) => string.IsNullOrEmpty(value) ? null : value;

    public static SwitchBuilder<TKey, TResult> Switch<TKey, TResult>(this TKey value) => AH.Switch<TKey, TResult>(value);

    /// <summary>The extension spelling of <see cref="AH.Switch{TKey, TResult}(TKey, IEqualityComparer{TKey})"/>.</summary>
    public static SwitchBuilder<TKey, TResult> Switch<TKey, TResult>(this TKey value, IEqualityComparer<TKey> comparer) => AH.Switch<TKey, TResult>(value, comparer);

    /// <summary>The type's (first) attribute of type <typeparamref name="T"/> (inherited ones included), or null.</summary>
    public static T GetCustomAttribute<T>(this Type type) where T : Attribute => (T)type.GetCustomAttributes(typeof(T), true).FirstOrDefault();

    /// <summary>The assembly's attribute of type <typeparamref name="T"/>, or null.</summary>
    public static T GetCustomAttribute<T>(this System.Reflection.Assembly assembly) where T : Attribute => System.Reflection.CustomAttributeExtensions.GetCustomAttribute<T>(assembly);

    /// <summary>The type's attributes of type <typeparamref name="T"/> (inherited ones included).</summary>
    public static IEnumerable<T> GetCustomAttributes<T>(this Type type) where T : Attribute => System.Reflection.CustomAttributeExtensions.GetCustomAttributes<T>(type, true);

    /// <summary>The value, or the first of the others that is neither null nor empty.</summary>
    public static string CoalesceString(this string value, params string[] others)
        => string.IsNullOrEmpty(value) ? AH.CoalesceString(others) : value;

    public static string CoalesceStr(this string value, params object[] others)
        => string.IsNullOrEmpty(value) ? AH.CoalesceStr(others) : value;

    /// <summary>The same date and time with <paramref name="kind"/> (no conversion).</summary>
    public static DateTime SetKind(this DateTime value, DateTimeKind kind) => DateTime.SpecifyKind(value, kind);

    /// <summary>A task that completes when the handle is signaled (or is canceled with the token).</summary>
    public static Task AsTask(this WaitHandle handle, CancellationToken cancellationToken)
    {
        if (handle == null)
            throw new ArgumentNullException(nameof(handle));

        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var registration = ThreadPool.RegisterWaitForSingleObject(handle, (state, timedOut) => ((TaskCompletionSource<bool>)state).TrySetResult(true), tcs, Timeout.Infinite, true);
        CancellationTokenRegistration ctr = default;
        if (cancellationToken.CanBeCanceled)
            ctr = cancellationToken.Register(() => tcs.TrySetCanceled(cancellationToken));
        tcs.Task.ContinueWith(_ =>
        {
            registration.Unregister(null);
            ctr.Dispose();
        }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
        return tcs.Task;
    }

    /// <summary>Sets the result on a thread-pool thread, so continuations never run on the caller's thread.</summary>
    public static void QueueTrySetResult<T>(this TaskCompletionSource<T> source, T result)
        => ThreadPool.QueueUserWorkItem(_ => source.TrySetResult(result));

    public static void QueueTrySetException<T>(this TaskCompletionSource<T> source, Exception exception)
        => ThreadPool.QueueUserWorkItem(_ => source.TrySetException(exception));

    public static void QueueTrySetCanceled<T>(this TaskCompletionSource<T> source)
        => ThreadPool.QueueUserWorkItem(_ => source.TrySetCanceled());
}
