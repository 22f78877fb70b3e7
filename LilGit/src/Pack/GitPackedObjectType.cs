/*
 * Packfile entry types: the four whole-object kinds plus offset-based and hash-based delta
 * entries.
 */
namespace LilGit.Pack;

internal enum GitPackedObjectType
{
    Unknown = 0,
    Commit = GitObjectType.Commit,
    Tree = GitObjectType.Tree,
    Blob = GitObjectType.Blob,
    Tag = GitObjectType.Tag,
    OffsetDelta = 6,
    HashDelta = 7
}
