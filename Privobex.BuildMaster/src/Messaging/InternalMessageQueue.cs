/*
 * A process-wide singleton that hands a message straight to the registered handler. With no
 * handler, it returns a completed task holding null.
 */
namespace Privobex.BuildMaster.Messaging;

public sealed class InternalMessageQueue
{
    public static readonly InternalMessageQueue Instance = new InternalMessageQueue();

    public Func<object, Task<object>> HandleServiceMessage { get; set; }

    public Task<object> SendMessageToServiceAsync(object message) => this.HandleServiceMessage?.Invoke(message) ?? Task.FromResult((object)null);
}
