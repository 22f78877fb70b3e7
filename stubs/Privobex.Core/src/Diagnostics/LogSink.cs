// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Helpers to write to an <see cref="ILogSink"/>.</summary>
public static class LogSink
{
    public static void Log(this ILogSink sink, MessageLevel level, string message) => sink?.Log(new LogMessageEventArgs(level, message));

    public static void Log(this ILogSink sink, MessageLevel level, string message, Exception exception)
        => sink?.Log(new LogMessageEventArgs(level, message, null, exception?.ToString(), null, exception));

    public static void LogDebug(this ILogSink sink, string message) => sink.Log(MessageLevel.Debug, message);
    public static void LogInformation(this ILogSink sink, string message) => sink.Log(MessageLevel.Information, message);
    public static void LogWarning(this ILogSink sink, string message) => sink.Log(MessageLevel.Warning, message);
    public static void LogError(this ILogSink sink, string message) => sink.Log(MessageLevel.Error, message);
    public static void LogError(this ILogSink sink, string message, Exception exception) => sink.Log(MessageLevel.Error, message, exception);
}
