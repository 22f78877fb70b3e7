// net48 lacks these members of later runtimes (and PowerShell 5.1 lacks InvokeAsync); this assembly's files call them.
using System.Management.Automation;

namespace Privobex.Agents.PowerShell
{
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
        extension(ArgumentOutOfRangeException)
        {
            public static void ThrowIfNegative(long value, string paramName = null)
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(paramName);
            }
        }
        extension(System.Management.Automation.Runspaces.RunspaceFactory)
        {
            /// <summary>PowerShell 7's argument order; 5.1 takes the host first.</summary>
            public static System.Management.Automation.Runspaces.Runspace CreateRunspace(System.Management.Automation.Runspaces.RunspaceConnectionInfo connectionInfo, System.Management.Automation.Host.PSHost host)
                => System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(host, connectionInfo);
        }
        extension(ObjectDisposedException)
        {
            public static void ThrowIf(bool condition, object instance)
            {
                if (condition)
                    throw new ObjectDisposedException(instance?.GetType().FullName);
            }
        }

        public static bool EndsWith(this string s, char c) => s.Length > 0 && s[s.Length - 1] == c;
        public static bool StartsWith(this string s, char c) => s.Length > 0 && s[0] == c;
        public static Task<PSDataCollection<PSObject>> InvokeAsync<TInput, TOutput>(this System.Management.Automation.PowerShell ps, PSDataCollection<TInput> input, PSDataCollection<TOutput> output)
            => Task.Factory.FromAsync(ps.BeginInvoke(input, output), r => { ps.EndInvoke(r); return (PSDataCollection<PSObject>)null; });
    }
}

namespace System.Threading.Tasks
{
    /// <summary>The non-generic TaskCompletionSource of later runtimes.</summary>
    internal sealed class TaskCompletionSource
    {
        private readonly TaskCompletionSource<object> inner;

        public TaskCompletionSource() => this.inner = new TaskCompletionSource<object>();
        public TaskCompletionSource(TaskCreationOptions options) => this.inner = new TaskCompletionSource<object>(options);

        public Task Task => this.inner.Task;
        public bool TrySetResult() => this.inner.TrySetResult(null);
        public void SetResult() => this.inner.SetResult(null);
        public bool TrySetException(Exception exception) => this.inner.TrySetException(exception);
        public bool TrySetCanceled() => this.inner.TrySetCanceled();
        public bool TrySetCanceled(CancellationToken cancellationToken) => this.inner.TrySetCanceled(cancellationToken);
    }
}

namespace System.Runtime.InteropServices
{
    /// <summary>The two List members of later runtimes' CollectionsMarshal that this assembly calls.</summary>
    internal static class CollectionsMarshal
    {
        public static void SetCount<T>(List<T> list, int count)
        {
            if (count < list.Count)
                list.RemoveRange(count, list.Count - count);
            while (list.Count < count)
                list.Add(default);
        }
        /// <summary>A span over the list's own array, so writes land in the list.</summary>
        public static Span<T> AsSpan<T>(List<T> list)
        {
            var items = (T[])typeof(List<T>).GetField("_items", Reflection.BindingFlags.NonPublic | Reflection.BindingFlags.Instance).GetValue(list);
            return new Span<T>(items, 0, list.Count);
        }
    }
}
