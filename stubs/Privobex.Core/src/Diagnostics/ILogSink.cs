// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Receives log messages.</summary>
public interface ILogSink
{
    void Log(IMessage message);
}
