namespace LilGit;

/// <summary>
/// Imported statically by <see cref="GitObject"/> and the fetch types; none of its members is
/// called, so it holds none.
/// </summary>
internal static class GitSnapshotWriter
{
}
