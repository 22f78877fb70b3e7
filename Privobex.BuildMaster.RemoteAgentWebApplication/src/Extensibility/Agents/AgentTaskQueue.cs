using System;
using System.Threading;

namespace Privobex.BuildMaster.Extensibility.Agents
{
    using Diagnostics = Privobex.Diagnostics; // Privobex.BuildMaster.Diagnostics would hide it
    /// <summary>
    /// Manages and executes tasks in a background thread.
    /// </summary>
    public static class AgentTaskQueue
    {
        /// <summary>
        /// Queues a task for background execution and retries upon failure.
        /// </summary>
        /// <param name="action">The action to perform.</param>
        /// <param name="attemptCount">The number of times to attempt the action if it fails.</param>
        /// <param name="retryDelay">The amount of time to wait before reattempting the action if it fails.</param>
        /// <param name="description">A description to use in the case of a failure.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="attemptCount"/> must be greater than zero.-or-
        /// <paramref name="retryDelay"/> must be greater than or equal to zero.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="action"/> is <see langword="null"/>.</exception>
        public static void QueueTask(Action action, int attemptCount, int retryDelay, string description)
        {
            if (action == null)
                throw new ArgumentNullException("action");
            if (attemptCount < 1)
                throw new ArgumentOutOfRangeException("attemptCount");
            if (retryDelay < 0)
                throw new ArgumentOutOfRangeException("retryDelay");

            var task = new AgentTask(action, attemptCount, retryDelay, description ?? string.Empty);
            ThreadPool.QueueUserWorkItem(RunTask, task);
        }

        private static void RunTask(object arg)
        {
            var task = (AgentTask)arg;
            bool retry = !task.IncrementAttempt();

            try
            {
                Diagnostics.Logger.Debug("Running task: " + task.Description);
                task.Action.Invoke();
                Diagnostics.Logger.Debug("Task completed successfully: " + task.Description);

                retry = false; // We don't need to retry this task
            }
            catch (Exception ex)
            {
                if (retry)
                    Diagnostics.Logger.Warning(string.Format("Task \"{0}\" failed; will try again in {1} ({2})", task.Description, new TimeSpan(0, 0, 0, 0, task.RetryDelay), ex.Message));
                else
                    Diagnostics.Logger.Error(string.Format("Task \"{0}\" failed after {1} attempts ({2})", task.Description, task.TotalRetries, ex.Message));
            }

            if (retry)
                task.SetTimer(); // try again after the desired interval
            else
                task.Dispose(); // otherwise, we're done
        }

        private sealed class AgentTask : IDisposable
        {
            private int currentAttempt;
            private Timer timer;

            public AgentTask(Action action, int retryCount, int retryDelay, string description)
            {
                this.Action = action;
                this.TotalRetries = retryCount;
                this.RetryDelay = retryDelay;
                this.Description = description;
            }

            public int TotalRetries { get; private set; }
            public int CurrentAttempt { get { return this.currentAttempt; } }
            public int RetryDelay { get; private set; }
            public Action Action { get; private set; }
            public string Description { get; private set; }

            public bool IncrementAttempt()
            {
                return Interlocked.Increment(ref this.currentAttempt) == this.TotalRetries;
            }

            public void SetTimer()
            {
                if (this.timer == null)
                {
                    this.timer = new Timer(RunTask, this, this.RetryDelay, Timeout.Infinite);
                }
                else
                {
                    this.timer.Change(this.RetryDelay, Timeout.Infinite);
                }
            }

            public void Dispose()
            {
                if (this.timer != null)
                    this.timer.Dispose();
            }
        }
    }
}
