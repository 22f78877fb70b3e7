using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Providers.Database;

/// <summary>
/// A provider for one database, reached through its connection string.
/// </summary>
public abstract class DatabaseProviderBase : ProviderBase
{
    [Persistent]
    public string ConnectionString { get; set; }
}
