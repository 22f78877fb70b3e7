namespace LilGit;

/// <summary>
/// Describes one object in a pack that failed verification and why.
/// </summary>
public sealed class PackVerificationFailure
{
    /// <summary>
    /// Records the pack file name, the object that failed and a description.
    /// </summary>
    internal PackVerificationFailure(string packfile, in GitSha1ObjectId objectId, string message)
    {
        Packfile = packfile;
        ObjectId = objectId;
        Message = message;
    }

    /// <summary>
    /// Gets the packfile.
    /// </summary>
    public string Packfile { get; }

    /// <summary>
    /// Gets the object ID.
    /// </summary>
    public GitSha1ObjectId ObjectId { get; }

    /// <summary>
    /// Gets the message.
    /// </summary>
    public string Message { get; }
}
