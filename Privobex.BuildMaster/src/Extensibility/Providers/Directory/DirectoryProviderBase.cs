namespace Privobex.BuildMaster.Extensibility.Providers.Directory;

/// <summary>
/// A provider of the oldest model for a directory that lists all of its users and groups, which the
/// directory browser's handler filters.
/// </summary>
public abstract class DirectoryProviderBase : ProviderBase
{
    public abstract UserInfo[] GetAllUsers();
    public abstract string[] GetAllGroupNames();
}
