// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.Extensibility;

/// <summary>How loading an extension went.</summary>
public sealed class ExtensionLoadResult
{
    private ExtensionLoadResult(bool loaded, string assemblyPath, Version version, IReadOnlyList<Exception> loadExceptions)
    {
        this.Loaded = loaded;
        this.AssemblyPath = assemblyPath;
        this.Version = version;
        this.LoadExceptions = loadExceptions ?? [];
    }

    public bool Loaded { get; }
    public string AssemblyPath { get; }
    public Version Version { get; }
    public IReadOnlyList<Exception> LoadExceptions { get; }

    public static ExtensionLoadResult FromSuccessfulLoad(string assemblyPath, Version version) => new(true, assemblyPath, version, null);
    public static ExtensionLoadResult FromFailedLoad(string assemblyPath, params Exception[] exceptions) => new(false, assemblyPath, null, exceptions);
}
