// Replacement for the maker's Privobex.Core library: only the members this product calls.
namespace Privobex.IO;

[Flags]
public enum FileCreationOptions
{
    None = 0,
    /// <summary>Existing files are overwritten.</summary>
    Overwrite = 1,
    /// <summary>The read-only attribute of an existing file is cleared first.</summary>
    RemoveReadOnly = 2,
    OverwriteReadOnly = Overwrite | RemoveReadOnly
}
