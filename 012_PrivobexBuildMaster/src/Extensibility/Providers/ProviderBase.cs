namespace Privobex.BuildMaster.Extensibility.Providers;

/// <summary>
/// A provider: a configured connection to an outside system (a database, source control, an issue
/// tracker, a user directory), stored as persisted-object XML and recreated from it by id.
/// </summary>
public abstract class ProviderBase : IExtensible, IDisposable
{
    /// <summary>
    /// Whether what the provider needs (client libraries, tools) is present on this machine.
    /// </summary>
    public virtual bool IsAvailable() => true;

    /// <summary>
    /// Throws when the provider cannot reach what it connects to with its settings.
    /// </summary>
    public abstract void ValidateConnection();

    public virtual void Dispose()
    {
    }
}
