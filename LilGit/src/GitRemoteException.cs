namespace LilGit;

/// <summary>
/// Thrown when a remote returns a non-success HTTP response. Carries the status code, the
/// response body as the message, and whatever headers the host returned (for example GitHub's
/// <c>X-RateLimit-*</c>, Retry-After, etc.) so callers can react appropriately.
/// </summary>
public sealed class GitRemoteException : Exception
{
    public GitRemoteException(int statusCode, string message, IReadOnlyDictionary<string, string> headers)
        : base(message)
    {
        StatusCode = statusCode;
        Headers = headers;
    }

    /// <summary>
    /// For errors a remote reports inside a successful response (such as a per-object LFS error),
    /// which carry no headers of their own.
    /// </summary>
    public GitRemoteException(int statusCode, string message)
        : this(statusCode, message, new Dictionary<string, string>())
    {
    }

    public int StatusCode { get; }
    public IReadOnlyDictionary<string, string> Headers { get; }

    internal static async Task ThrowIfNotSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
            return;

        // Multi-valued headers are joined with ", " into one string. Only response headers are
        // copied, not content headers. Keys keep the host's casing and are compared
        // case-sensitively.
        Dictionary<string, string> headers = response.Headers.ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
        // Cancelling while the body is read raises a cancellation exception instead of this one.
        string body = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);

        // An empty body yields an empty message.
        throw new GitRemoteException((int)response.StatusCode, body, headers);
    }
}
