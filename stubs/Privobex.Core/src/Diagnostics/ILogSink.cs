// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.Diagnostics;

/// <summary>Something that receives log messages; <see cref="LogSink"/> adds the LogX helpers.</summary>
public interface ILogSink
{
    void Log(IMessage message);
}
