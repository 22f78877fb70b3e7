namespace Privobex.BuildMaster.Extensibility.Providers.SourceControl;

/// <summary>
/// A provider for a source control system.
/// </summary>
public abstract class SourceControlProviderBase : ProviderBase
{
    /// <summary>
    /// The directory at the path in source control, with its subdirectories and files.
    /// </summary>
    public abstract Files.DirectoryEntryInfo GetDirectoryEntryInfo(string sourcePath);
}
