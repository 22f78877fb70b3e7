// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Writes log messages; LogDebug, LogInformation and the others are extensions in <see cref="Logger"/>.</summary>
public interface ILogger
{
    void Log(MessageLevel level, string message);
}
