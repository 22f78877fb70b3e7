using System.Security.Cryptography;

namespace Privobex.Agents;

/// <summary>
/// <see cref="Privobex.Agents.AgentEndpoint.UniqueKey"/> for a connected agent.
/// </summary>
/// <param name="uniqueKey">Unique key.</param>
public sealed class PullAgentHostIdentifier(byte[] uniqueKey) : IEquatable<PullAgentHostIdentifier>
{
    /// <summary>
    /// Gets the <see cref="Privobex.Agents.AgentEndpoint.UniqueKey"/>.
    /// </summary>
    public byte[] UniqueKey { get; } = uniqueKey ?? throw new ArgumentNullException(nameof(uniqueKey));

    /// <summary>
    /// Indicates whether the current object is equal to another object of the same type.
    /// </summary>
    /// <param name="other">An object to compare with this object.</param>
    /// <returns>True if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.</returns>
    public bool Equals(PullAgentHostIdentifier? other)
    {
        if (ReferenceEquals(this, other))
            return true;

        if (other == null)
            return false;

        // Compares key contents, not array references, so keys received on different connections
        // still match.
        return AH.Equals(this.UniqueKey, other.UniqueKey);
    }
    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>True, if the specified object is equal to the current object; otherwise, false.</returns>
    public override bool Equals(object? obj) => obj is PullAgentHostIdentifier id && this.Equals(id);
    /// <summary>
    /// Serves as the default hash function.
    /// </summary>
    /// <returns>A hash code for the current object.</returns>
    public override int GetHashCode() => AH.GetHashCode(this.UniqueKey);
}
