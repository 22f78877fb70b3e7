// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Something that logs by raising <see cref="MessageLogged"/>; <see cref="LoggerExtensions"/> adds the LogX helpers.</summary>
public interface ILogger
{
    event EventHandler<LogMessageEventArgs> MessageLogged;

    void Log(MessageLevel logLevel, string message);
}
