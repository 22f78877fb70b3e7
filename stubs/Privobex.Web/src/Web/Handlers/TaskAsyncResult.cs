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

        public static void End(IAsyncResult result) => Wait(((TaskAsyncResult)result).task, HttpContext.Current);

        /// <summary>
        /// Waits for a request's task. A Response.End (or Redirect) after an await aborts the pool thread the
        /// continuation ran on (Mono's System.Web aborts whichever thread calls it), so the task ends with that
        /// ThreadAbortException: the request is then completed, as Response.End does on the request's own thread,
        /// rather than the exception being thrown on into System.Web's pipeline (as an error, or, where it resets an
        /// abort this thread never had, failing there and leaving the request unanswered).
        /// </summary>
        public static void Wait(Task task, HttpContext context)
        {
            try
            {
                task.GetAwaiter().GetResult();
            }
            catch (ThreadAbortException)
            {
                if ((Thread.CurrentThread.ThreadState & ThreadState.AbortRequested) != 0)
                    Thread.ResetAbort(); // the continuation ran on this thread: the abort is the request's end, not this thread's
                context?.ApplicationInstance?.CompleteRequest();
            }
        }
    }
}
