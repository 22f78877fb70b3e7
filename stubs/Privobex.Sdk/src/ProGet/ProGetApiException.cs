// Replacement for the maker's SDK library: only the members this product calls.
using System.Net;

namespace Privobex.ProGet;

/// <summary>The package server answered a request with an error.</summary>
public sealed class ProGetApiException : Exception
{
    public ProGetApiException(HttpStatusCode statusCode, string message)
        : base(message)
    {
        this.StatusCode = statusCode;
    }

    public HttpStatusCode StatusCode { get; }
}
