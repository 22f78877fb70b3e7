// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web.Handlers
{
    /// <summary>Adapts a task to the Begin/End pattern of System.Web's asynchronous handlers and events.</summary>
    internal static class TaskAsyncResult
    {
        public static IAsyncResult Begin(Task task, AsyncCallback callback, object state)
        {
            var tcs = new TaskCompletionSource<object>(state);
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    tcs.TrySetException(t.Exception.InnerExceptions);
                else if (t.IsCanceled)
                    tcs.TrySetCanceled();
                else
                    tcs.TrySetResult(null);
                callback?.Invoke(tcs.Task);
            }, TaskScheduler.Default);
            return tcs.Task;
        }

        public static void End(IAsyncResult result) => ((Task)result).GetAwaiter().GetResult();
    }
}
