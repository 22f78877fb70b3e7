// Replacement for the maker's Privobex.Web library: only the members this product calls.
namespace Privobex.Web;

/// <summary>How the plan editor presents a property.</summary>
public enum FieldEditMode
{
    Normal,
    Multiline,
    Password,
    ServerFilePath,
    ServerDirectoryPath,
    FilePath,
    FilePathBrowser,
    FileFromDirectory,
    Persistent
}
