/*
 * Git object kinds, whose numbers GitPackedObjectType's matching members reuse.
 */
namespace LilGit;

public enum GitObjectType
{
    Unknown = 0,
    Commit = 1,
    Tree = 2,
    Blob = 3,
    Tag = 4
}
