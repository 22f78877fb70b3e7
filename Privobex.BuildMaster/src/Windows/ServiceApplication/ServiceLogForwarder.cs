using Privobex.BuildMaster.Messaging;
using Privobex.Diagnostics;

namespace Privobex.BuildMaster.Windows.ServiceApplication;

/// <summary>
/// Sends the service's log to the web nodes (as ServiceLogMessage, for the service monitor page) for five
/// minutes after a web node asked for it with EnableServiceLoggingMessage.
/// </summary>
public sealed class ServiceLogForwarder(DatabaseMessageQueue queue) : IMessenger
{
    [ThreadStatic]
    private static bool sending;
    private DateTime enabledUntil;

    public void Enable() => this.enabledUntil = DateTime.UtcNow.AddMinutes(5);

    public void Message(IMessage message)
    {
        // A failure while sending is itself logged: that message is not sent again.
        if (sending || DateTime.UtcNow >= this.enabledUntil)
            return;

        sending = true;
        try
        {
            queue.BroadcastMessage(new ServiceLogMessage(message.Level, message.Message), "W");
        }
        catch (Exception ex)
        {
            Logger.Log(MessageLevel.Warning, "The service log could not be sent to the web application: " + ex.Message, "Service");
        }
        finally
        {
            sending = false;
        }
    }
}
