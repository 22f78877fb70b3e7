// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Helpers to write to an <see cref="ILogger"/>.</summary>
public static class LoggerExtensions
{
    public static void LogDebug(this ILogger logger, string message) => logger?.Log(MessageLevel.Debug, message);
    public static void LogInformation(this ILogger logger, string message) => logger?.Log(MessageLevel.Information, message);
    public static void LogWarning(this ILogger logger, string message) => logger?.Log(MessageLevel.Warning, message);
    public static void LogError(this ILogger logger, string message) => logger?.Log(MessageLevel.Error, message);
}
