namespace Privobex.BuildMaster.Extensibility.Providers.SourceControl;

/// <summary>
/// A repository of a source control provider that holds several, with its settings edited by a
/// repository editor and stored as persisted-object XML.
/// </summary>
public abstract class RepositoryBase : IExtensible
{
}
