// Replacement for the maker's core library: only the members this product calls.
namespace Privobex.UPack.Net;

/// <summary>How a <see cref="UniversalFeedClient"/> gets the HttpClient for a request URL.</summary>
public sealed class DefaultApiTransport
{
    /// <summary>Given the request URL, the client to send it with; when null, a client per feed is made.</summary>
    public Func<Uri, HttpClient> HttpClientFactory { get; set; }
}
