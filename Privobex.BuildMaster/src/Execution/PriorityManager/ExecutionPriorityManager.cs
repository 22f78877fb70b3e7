/*
 * Holds back executions while any execution with a higher priority is registered. Three
 * collections, guarded by one lock, hold each execution's priority, the executions at each
 * priority (highest first), and the waiters at each priority. An execution is registered by
 * SetPriority or by its first WaitAsync, and it waits there for its turn. It must then call
 * ExecutionFinished, because waiters at lower priorities are released only when the last execution
 * at a priority is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Execution.PriorityManager
{
    public sealed class ExecutionPriorityManager
    {
        /// <summary>
        /// Reverses integer order so both sorted dictionaries list the highest priority first; the
        /// first key is the current highest priority, and every TakeWhile below relies on this.
        /// </summary>
        private static readonly Comparer<int> intDescComparer = Comparer<int>.Create((a, b) => b - a);

        private readonly object Lock = new object();
        private readonly Dictionary<int, int> ExecutionPriorities = new Dictionary<int, int>();
        /// <summary>
        /// RemoveExecution drops a key as soon as its set is empty, so no key ever maps to an empty
        /// set.
        /// </summary>
        private readonly SortedDictionary<int, SortedSet<int>> ExecutionsByPriority = new SortedDictionary<int, SortedSet<int>>(intDescComparer);
        private readonly SortedDictionary<int, List<TaskCompletionSource<object>>> WaitingByPriority = new SortedDictionary<int, List<TaskCompletionSource<object>>>(intDescComparer);

        public static ExecutionPriorityManager Instance { get; } = new ExecutionPriorityManager();

        public int? GetPriority(int executionId)
        {
            lock (this.Lock)
            {
                if (this.ExecutionPriorities.TryGetValue(executionId, out var priority))
                    return priority;
                else
                    return null;
            }
        }

        /// <summary>
        /// With a null priority every registered execution is counted; otherwise only executions at
        /// strictly higher priorities are counted. Example: sets of 2 at 10, 1 at 5 and 3 at 0,
        /// with priority 5, give 2, because TakeWhile stops at key 5.
        /// </summary>
        public int CountHigherPriorityExecutions(int? priority)
        {
            lock (this.Lock)
            {
                var q = this.ExecutionsByPriority
                    .TakeWhile(p => !priority.HasValue || p.Key > priority.Value)
                    .Select(p => p.Value.Count);

                return q.Sum();
            }
        }

        /// <summary>
        /// Returns true only when the removal emptied its priority's set, which is the only case
        /// where the highest priority can drop; an unknown ID, or a priority still in use, returns
        /// false.
        /// </summary>
        private bool RemoveExecution(int executionId)
        {
            if (this.ExecutionPriorities.TryGetValue(executionId, out var priority))
            {
                this.ExecutionPriorities.Remove(executionId);
                this.ExecutionsByPriority[priority].Remove(executionId);
                if (this.ExecutionsByPriority[priority].Count == 0)
                {
                    this.ExecutionsByPriority.Remove(priority);
                    return true;
                }
            }

            return false;
        }

        private void ResumeExecutions()
        {
            // resume waiters whose priority is higher than or equal to the current highest priority
            int highestPriority = this.ExecutionsByPriority.Keys.Cast<int?>().FirstOrDefault() ?? int.MinValue;

            var q = this.WaitingByPriority.TakeWhile(p => p.Key >= highestPriority);
            // The matched entries are copied first, because removing keys while enumerating the
            // dictionary itself would throw.
            foreach (var item in q.ToArray())
            {
                this.WaitingByPriority.Remove(item.Key);
                foreach (var tcs in item.Value)
                    tcs.TrySetResult(null);
            }
        }

        /// <summary>
        /// Resumes waiters afterwards, because lowering the highest execution's priority can let
        /// waiters at lower priorities proceed.
        /// </summary>
        public void SetPriority(int executionId, int priority)
        {
            lock (this.Lock)
            {
                this.RemoveExecution(executionId);

                this.SetPriorityInternal(executionId, priority);

                this.ResumeExecutions();
            }
        }

        private void SetPriorityInternal(int executionId, int priority)
        {
            this.ExecutionPriorities[executionId] = priority;
            if (!this.ExecutionsByPriority.TryGetValue(priority, out var q))
            {
                q = new SortedSet<int>();
                this.ExecutionsByPriority[priority] = q;
            }

            q.Add(executionId);
        }

        /// <summary>
        /// WaitAsync runs while this lock is held; Monitor locks are reentrant. For an unknown ID
        /// it registers the default priority before the indexer reads it, and without that the
        /// indexer would throw KeyNotFoundException.
        /// </summary>
        public Task GetPriorityAndWaitAsync(int executionId, ILogSink logger, CancellationToken cancellationToken, out int? priority)
        {
            lock (this.Lock)
            {
                var task = this.WaitAsync(executionId, logger, cancellationToken);
                priority = this.ExecutionPriorities[executionId];
                return task;

            }
        }

        public Task WaitAsync(int executionId, ILogSink logger, CancellationToken cancellationToken)
        {
            int priority;
            lock (this.Lock)
            {
                if (!this.ExecutionPriorities.TryGetValue(executionId, out priority))
                {
                    logger?.LogDebug("No priority set for current execution. Setting to default value.");
                    priority = 0;
                    this.SetPriorityInternal(executionId, priority);
                }

                logger?.LogDebug($"Current execution: #{executionId}");
                logger?.LogDebug($"Priority: {priority}");
                // Since this execution is registered, the first key is at least its own priority;
                // equality means nothing higher is running.
                if (this.ExecutionsByPriority.Keys.First() <= priority)
                {
                    logger?.LogDebug("No higher priority executions are currently running.");
                    return PrivobexLib.NullTask;
                }
            }

            // Called outside the lock, so a higher execution may finish before the waiter is
            // queued; queuing re-checks the current highest priority to cover that case.
            return WaitForPriorityAsync(priority, logger, cancellationToken);
        }

        public void ExecutionFinished(int executionId)
        {
            lock (this.Lock)
            {
                if (this.RemoveExecution(executionId))
                {
                    this.ResumeExecutions();
                }
            }
        }

        /// <summary>
        /// The task completes when ResumeExecutions sets the result. It ends as canceled when the
        /// token fires; a canceled source stays in its list until that priority is released, and
        /// TrySetResult then leaves it as it is.
        /// </summary>
        private async Task WaitForPriorityAsync(int ownPriority, ILogSink logger, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<object>();
            lock (this.Lock)
            {
                if (!this.WaitingByPriority.TryGetValue(ownPriority, out var waiting))
                {
                    waiting = new List<TaskCompletionSource<object>>();
                    this.WaitingByPriority[ownPriority] = waiting;
                }

                waiting.Add(tcs);

                if (logger != null)
                {
                    logger.LogDebug("Current executions by priority:");
                    foreach (var priorityEntry in this.ExecutionsByPriority)
                    {
                        if (this.WaitingByPriority.TryGetValue(priorityEntry.Key, out var priorityWaitingTasks))
                            logger.LogDebug($"Priority {priorityEntry.Key}: #{string.Join(", #", priorityEntry.Value)} ({priorityWaitingTasks.Count} waiting)");
                        else
                            logger.LogDebug($"Priority {priorityEntry.Key}: #{string.Join(", #", priorityEntry.Value)}");
                    }
                }

                this.ResumeExecutions();
            }

            // Disposing the registration after the await stops a later cancellation from reaching
            // the source; a canceled token makes the await throw TaskCanceledException.
            using (cancellationToken.Register(() => tcs.TrySetCanceled()))
            {
                await tcs.Task;
                logger?.LogDebug("All higher priority executions have finished.");
            }
        }
    }
}
