// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Helpers for writing to an <see cref="ILogSink"/>.</summary>
public static class LogSink
{
    public static void Log(this ILogSink sink, MessageLevel level, string message) => sink?.Log(new LogMessageEventArgs(level, message));
}
