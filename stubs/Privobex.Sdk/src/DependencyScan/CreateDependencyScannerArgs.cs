// Replacement for the maker's SDK library: only the members this product calls.
namespace Privobex.DependencyScan;

/// <summary>What a scanner is created for.</summary>
public sealed class CreateDependencyScannerArgs
{
    public CreateDependencyScannerArgs(string projectFilePath, ISourceFileSystem fileSystem, bool doNotScanNodeModules = false, bool doNotScanVirtualEnv = false)
    {
        this.ProjectFilePath = projectFilePath ?? throw new ArgumentNullException(nameof(projectFilePath));
        this.FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        this.DoNotScanNodeModules = doNotScanNodeModules;
        this.DoNotScanVirtualEnv = doNotScanVirtualEnv;
    }

    public string ProjectFilePath { get; }
    public ISourceFileSystem FileSystem { get; }
    public bool DoNotScanNodeModules { get; }
    public bool DoNotScanVirtualEnv { get; }
}
