/*
 * Unnumbered, so FileSystem is 0 and the default, while None is 2.
 */
namespace Privobex.BuildMaster.Artifacts;

public enum ArtifactStorageMode
{
    FileSystem,
    AssetDirectory,
    None
}
