// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.IO;

/// <summary>What may happen to a file that is already there.</summary>
[Flags]
public enum FileCreationOptions
{
    Default = 0,
    Overwrite = 1,
    RemoveReadOnly = 2,
    OverwriteReadOnly = Overwrite | RemoveReadOnly
}
