// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Diagnostics;

[Serializable]
public sealed class LogMessageEventArgs : EventArgs, IMessage
{
    public LogMessageEventArgs(MessageLevel level, string message)
    {
        this.Level = level;
        this.Message = message;
    }

    public MessageLevel Level { get; }
    public string Message { get; }
}
