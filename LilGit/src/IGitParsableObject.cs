/*
 * Static parse contract that builds an object from its id and raw bytes.
 */
namespace LilGit;

internal interface IGitParsableObject<TSelf> where TSelf : IGitParsableObject<TSelf>
{
    static abstract TSelf Parse(in GitSha1ObjectId id, ReadOnlySpan<byte> data);
}
