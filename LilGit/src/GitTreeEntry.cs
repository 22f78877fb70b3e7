/*
 * Holds one parsed tree entry: the target object ID, its file mode and its name.
 */
namespace LilGit;

public sealed class GitTreeEntry
{
    public GitTreeEntry(in GitSha1ObjectId target, GitFileMode mode, string name)
    {
        Target = target;
        FileMode = mode;
        Name = name;
    }

    public GitSha1ObjectId Target { get; }

    public GitFileMode FileMode { get; }

    public string Name { get; }
}
