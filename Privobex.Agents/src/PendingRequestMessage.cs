/*
 * Holds a request's ID and command with a completion source whose continuations run
 * asynchronously.
 */
namespace Privobex.Agents;

internal sealed class PendingRequestMessage(Guid id, AgentCommand command)
{
    public TaskCompletionSource<object?> CompletionSource { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Guid Id { get; } = id;
    public AgentCommand RequestCommand { get; } = command;
}
