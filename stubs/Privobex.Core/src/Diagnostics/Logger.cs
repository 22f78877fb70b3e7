// Replacement for the maker's core library: only the members this product calls.
using System.Globalization;

namespace Privobex.Diagnostics;

/// <summary>
/// The process-wide log: each message goes to every messenger added with <see cref="AddMessenger"/>.
/// A messenger that throws does not stop the others.
/// </summary>
public static class Logger
{
    private static readonly object sync = new();
    private static IMessenger[] messengers = [];

    public static void AddMessenger(IMessenger messenger)
    {
        if (messenger == null)
            throw new ArgumentNullException(nameof(messenger));
        lock (sync)
            messengers = [.. messengers, messenger];
    }

    public static void RemoveMessenger(IMessenger messenger)
    {
        lock (sync)
            messengers = messengers.Where(m => !ReferenceEquals(m, messenger)).ToArray();
    }

    public static void Log(IMessage message)
    {
        if (message == null)
            return;
        foreach (var messenger in Volatile.Read(ref messengers))
        {
            try
            {
                messenger.Message(message);
            }
            catch
            {
                // A failing destination must not break the code that logs.
            }
        }
    }

    public static void Log(MessageLevel level, string message) => Log(new LogMessageEventArgs(level, message));
    public static void Log(MessageLevel level, string message, string category) => Log(new LogMessageEventArgs(level, message, category));
    public static void Log(MessageLevel level, string message, string category, string details) => Log(new LogMessageEventArgs(level, message, category, details));
    public static void Log(MessageLevel level, string message, string category, string details, Exception exception)
        => Log(new LogMessageEventArgs(level, message, category, details, null, exception));

    public static void Debug(string message) => Log(MessageLevel.Debug, message);
    public static void Debug(string format, params object[] args) => Log(MessageLevel.Debug, Format(format, args));
    public static void Information(string message) => Log(MessageLevel.Information, message);
    public static void Information(string format, params object[] args) => Log(MessageLevel.Information, Format(format, args));
    public static void Warning(string message) => Log(MessageLevel.Warning, message);
    public static void Warning(string format, params object[] args) => Log(MessageLevel.Warning, Format(format, args));
    public static void Error(string message) => Log(MessageLevel.Error, message);
    public static void Error(string format, params object[] args) => Log(MessageLevel.Error, Format(format, args));

    private static string Format(string format, object[] args) => args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args);
}
