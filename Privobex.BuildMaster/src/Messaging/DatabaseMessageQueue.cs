/*
 * Exchanges request and reply messages between nodes through a database table, serializing each
 * object with SlimBinaryFormatter. StartListening starts a loop that reads this node's messages
 * every 5 seconds. Requests go to handleMessage and the result is written back as a reply. Replies
 * complete the TaskCompletionSource that the waiting sender stored in pendingResponses under its
 * request id. Replies are only matched while that loop runs, and Dispose stops the loop and
 * cancels every wait.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Privobex.BuildMaster.Data;
using Privobex.Data;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Messaging;

#nullable disable

public sealed class DatabaseMessageQueue : IDisposable
{
    private Task pollTask;
    private readonly Func<object, Task<object>> handleMessage;
    /// <summary>
    /// Keyed by the database id of an outgoing request. The poll loop removes an entry when a reply
    /// names its id, and the sender removes it again in finally, so any later reply finds nothing.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource<object>> pendingResponses;
    private readonly CancellationTokenSource stopToken;

    public DatabaseMessageQueue(int listenNodeId, Func<object, Task<object>> handleMessage)
    {
        this.handleMessage = handleMessage;
        this.pendingResponses = new ConcurrentDictionary<int, TaskCompletionSource<object>>();
        this.stopToken = new CancellationTokenSource();
        this.ListenNodeId = listenNodeId;
    }

    public int ListenNodeId { get; }

    public void StartListening()
    {
        this.pollTask = Task.Run(() => this.PollMessagesAsync(this.stopToken.Token));
    }

    /// <summary>
    /// Stores one row per recipient and yields replies in the order they arrive, not in recipient
    /// order.
    /// </summary>
    public async IAsyncEnumerable<object> BroadcastMessageWithResponsesAsync(object message, string nodeType = null, [EnumeratorCancellation]CancellationToken cancellationToken = default)
    {
        var messages = await DB.NodeMessages_BroadcastMessageAsync(
            Source_ClusterNode_Id: this.ListenNodeId, 
            Message_Bytes: SlimBinaryFormatter.SerializeToByteArray(message),
            ResponseExpected_Indicator: true,
            NodeType_Code: nodeType
        ).ConfigureAwait(false);
        if (messages.Count == 0)
            yield break;

        // The 10-second limit covers the whole broadcast, not each reply. With three recipients
        // and one reply after 2 s, the other two have 8 s left.
        using var timeoutSource = new CancellationTokenSource(10000);
        using var combinedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);

        var tcsList = new List<TaskCompletionSource<object>>(messages.Count);
        using var _ = combinedSource.Token.Register(() =>
        {
            // The list is copied first because the callback can run on the timer's thread while
            // the loop below is still adding to it.
            foreach (var t in tcsList.ToArray())
                t.TrySetCanceled(combinedSource.Token);
        });

        foreach (var msg in messages)
        {
            var tcs = new TaskCompletionSource<object>();
            tcsList.Add(tcs);
            this.pendingResponses[msg.NodeMessage_Id] = tcs;
        }

        var tasks = tcsList.Select(t => t.Task).ToList();
        try
        {
            while (tasks.Count > 0)
            {
                var completed = await Task.WhenAny(tasks).ConfigureAwait(false);
                tasks.Remove(completed);
                // After a timeout or cancellation the remaining tasks are canceled, and reading
                // Result on one throws. The sequence therefore ends with that exception instead of
                // skipping unanswered nodes.
                yield return completed.Result;
            }
        }
        finally
        {
            // Also runs when the caller stops enumerating early, so replies still in flight are
            // then dropped.
            foreach (var msg in messages)
                this.pendingResponses.TryRemove(msg.NodeMessage_Id, out var pending);
        }
    }

    /// <summary>
    /// Returns the reply object, or throws TaskCanceledException after 10 seconds or on
    /// cancellation. The timer starts before the insert, so the insert time counts against the
    /// limit.
    /// </summary>
    public async Task<object> SendMessageWithResponseAsync(object message, int? targetNodeId = null, CancellationToken cancellationToken = default)
    {
        using var timeoutSource = new CancellationTokenSource(10000);
        using var combinedSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutSource.Token);

        var tcs = new TaskCompletionSource<object>();
        var messageId = (await DB.NodeMessages_CreateMessageAsync(
            Source_ClusterNode_Id: this.ListenNodeId,
            Target_ClusterNode_Id: targetNodeId,
            Message_Bytes: SlimBinaryFormatter.SerializeToByteArray(message),
            ResponseExpected_Indicator: true
        ).ConfigureAwait(false)).Value;
        this.pendingResponses[messageId] = tcs;

        try
        {
            using var _ = combinedSource.Token.Register(() => tcs.TrySetCanceled(combinedSource.Token));
            return await tcs.Task.ConfigureAwait(false);
        }
        finally
        {
            _ = this.pendingResponses.TryRemove(messageId, out _);
        }
    }

    public void BroadcastMessage(object message, string nodeType = null) => DB.NodeMessages_BroadcastMessage(this.ListenNodeId, SlimBinaryFormatter.SerializeToByteArray(message), true, NodeType_Code: nodeType);
    /// <summary>
    /// Nothing is added to pendingResponses, so the poll loop drops any reply to this message.
    /// </summary>
    public Task SendMessageAsync(object message, int? targetNodeId = null) => DB.NodeMessages_CreateMessageAsync(this.ListenNodeId, targetNodeId, SlimBinaryFormatter.SerializeToByteArray(message));
    public void SendMessage(object message, int? targetNodeId = null) => DB.NodeMessages_CreateMessage(this.ListenNodeId, targetNodeId, SlimBinaryFormatter.SerializeToByteArray(message));

    /// <summary>
    /// Does not wait for the loop to finish. Each sender still waiting gets TaskCanceledException
    /// from its await.
    /// </summary>
    public void Dispose()
    {
        if (this.pollTask != null)
        {
            this.stopToken.Cancel();
            this.pollTask = null;

            foreach (var tcs in this.pendingResponses.Values)
                tcs.TrySetCanceled();
        }
    }

    private async Task PollMessagesAsync(CancellationToken stopToken)
    {
        // Only OperationCanceledException is caught, so a failing database call ends the loop and
        // faults its task.
        try
        {
            while (!stopToken.IsCancellationRequested)
            {
                var messages = await DB.NodeMessages_GetMessagesForNodeAsync(this.ListenNodeId).ConfigureAwait(false);
                foreach (var message in messages.OrderBy(m => m.NodeMessage_Id))
                {
                    // Requests older than one minute are skipped, so one created 90 s ago is
                    // ignored. Replies are handled at any age.
                    if (message.ResponseTo_NodeMessage_Id == null && DateTime.UtcNow.Subtract(message.Created_Date) >= TimeSpan.FromMinutes(1))
                        continue;

                    object messageObject;
                    try
                    {
                        messageObject = SlimBinaryFormatter.DeserializeFromByteArray(message.Message_Bytes);
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    if (message.ResponseTo_NodeMessage_Id != null)
                    {
                        // With no waiter left, because it timed out, finished or never registered,
                        // the reply is dropped.
                        if (this.pendingResponses.TryRemove(message.ResponseTo_NodeMessage_Id.Value, out var responseTcs))
                            responseTcs.TrySetResult(messageObject);
                    }
                    else
                    {
                        object response;
                        try
                        {
                            // Handlers are awaited one at a time, so a slow handler delays every
                            // later message and the next poll.
                            response = await this.handleMessage(messageObject).ConfigureAwait(false);
                        }
                        catch (Exception) when (!stopToken.IsCancellationRequested)
                        {
                            // A failing handler is skipped while the queue runs. Once stopping,
                            // its exception leaves the loop.
                            continue;
                        }
                        if ((bool)message.ResponseExpected_Indicator)
                        {
                            // The reply goes to the request's source node with the request id in
                            // ResponseTo_NodeMessage_Id, which that node uses to find its waiter.
                            // A null result is still sent.
                            await DB.NodeMessages_CreateMessageAsync(
                                Source_ClusterNode_Id: this.ListenNodeId,
                                Target_ClusterNode_Id: message.Source_ClusterNode_Id,
                                Message_Bytes: SlimBinaryFormatter.SerializeToByteArray(response),
                                ResponseTo_NodeMessage_Id: message.NodeMessage_Id
                            ).ConfigureAwait(false);
                        }
                    }
                }

                // Cancelling the token ends this wait early with OperationCanceledException, which
                // is caught below.
                await Task.Delay(5000, stopToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
