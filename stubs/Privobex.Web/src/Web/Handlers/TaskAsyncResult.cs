// Replacement for the maker's Privobex.Web library: only the members this product calls.
using System.Threading;
using System.Web;

namespace Privobex.Web.Handlers
{
    /// <summary>
    /// Adapts a task to the Begin/End pattern of System.Web's asynchronous handlers and events: a task already done
    /// completes synchronously (the pipeline goes on in the same call); otherwise the callback runs when it is done,
    /// with the request's <see cref="HttpContext.Current"/> restored on that thread, as the pipeline goes on there.
    /// </summary>
    internal sealed class TaskAsyncResult : IAsyncResult
    {
        private readonly Task task;

        private TaskAsyncResult(Task task, object state, bool completedSynchronously)
        {
            this.task = task;
            this.AsyncState = state;
            this.CompletedSynchronously = completedSynchronously;
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle => ((IAsyncResult)this.task).AsyncWaitHandle;
        public bool CompletedSynchronously { get; }
        public bool IsCompleted => this.task.IsCompleted;

        /// <summary>Starts a request's task under <see cref="RequestContextFlow"/>, then as below.</summary>
        public static IAsyncResult Begin(Func<Task> start, AsyncCallback callback, object state)
            => Begin(RequestContextFlow.Run(start), callback, state);

        public static IAsyncResult Begin(Task task, AsyncCallback callback, object state)
        {
            if (task == null)
                throw new ArgumentNullException(nameof(task));
            if (task.IsCompleted)
            {
                var done = new TaskAsyncResult(task, state, true);
                callback?.Invoke(done);
                return done;
            }

            var context = HttpContext.Current;
            var result = new TaskAsyncResult(task, state, false);
            task.ContinueWith(_ =>
            {
                var previous = HttpContext.Current;
                HttpContext.Current = context;
                try
                {
                    callback?.Invoke(result);
                }
                finally
                {
                    HttpContext.Current = previous;
                }
            }, TaskScheduler.Default);
            return result;
        }

        public static void End(IAsyncResult result) => ((TaskAsyncResult)result).task.GetAwaiter().GetResult();
    }
}
