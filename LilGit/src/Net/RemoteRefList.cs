/*
 * Fixed snapshot of a remote's refs: an optional head name, ref names mapped to object ids, and
 * object ids mapped to peeled ids.
 */
namespace LilGit.Net;

internal sealed class RemoteRefList(
    string? head,
    IReadOnlyDictionary<string, GitSha1ObjectId> refs,
    IReadOnlyDictionary<GitSha1ObjectId, GitSha1ObjectId> peeledRefs)
{
    public string? Head { get; } = head;
    public IReadOnlyDictionary<string, GitSha1ObjectId> Refs { get; } = refs;
    public IReadOnlyDictionary<GitSha1ObjectId, GitSha1ObjectId> PeeledRefs { get; } = peeledRefs;
}
