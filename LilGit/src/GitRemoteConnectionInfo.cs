/*
 * Remote URL plus optional credentials, an HttpClient factory and a bearer-authentication flag.
 */
using System.Net.Http;

namespace LilGit;

public sealed record GitRemoteConnectionInfo(
    string Url,
    string? UserName = default,
    string? Password = default,
    Func<HttpClient>? HttpClientFactory = default,
    bool UseBearerAuthentication = false);
