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

    /// <summary>
    /// A debug message from <paramref name="source"/>: to it when it is a log sink, else to the
    /// program's <see cref="Logger"/> under the source's type name.
    /// </summary>
    public static void LogDebug(object source, string message) => Log(source, MessageLevel.Debug, message);
    /// <summary>As <see cref="LogDebug(object, string)"/>, a warning.</summary>
    public static void LogWarning(object source, string message) => Log(source, MessageLevel.Warning, message);

    private static void Log(object source, MessageLevel level, string message)
    {
        if (source is ILogSink sink)
            sink.Log(level, message);
        else
            Logger.Log(level, message, source?.GetType().Name);
    }

    public static void LogDebug(this ILogSink sink, string format, params object[] args) => sink.Log(MessageLevel.Debug, Format(format, args));
    public static void LogInformation(this ILogSink sink, string format, params object[] args) => sink.Log(MessageLevel.Information, Format(format, args));
    public static void LogWarning(this ILogSink sink, string format, params object[] args) => sink.Log(MessageLevel.Warning, Format(format, args));
    public static void LogError(this ILogSink sink, string format, params object[] args) => sink.Log(MessageLevel.Error, Format(format, args));

    internal static string Format(string format, object[] args)
        => args == null || args.Length == 0 ? format : string.Format(System.Globalization.CultureInfo.CurrentCulture, format, args);
}
