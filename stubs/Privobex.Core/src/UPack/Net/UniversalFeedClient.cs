// Replacement for the maker's core library: only the members this product calls.
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.UPack.Net;

/// <summary>
/// A client of a universal package feed's HTTP API (versions, packages, search, download,
/// download-file, upload). Without a transport, requests go through HttpWebRequest and an HTTP
/// error is a <see cref="WebException"/> that carries the response; with a transport's HttpClient,
/// an HTTP error is an <see cref="HttpRequestException"/>.
/// </summary>
public sealed class UniversalFeedClient
{
    private readonly DefaultApiTransport transport;

    public UniversalFeedClient(string endpointUrl) : this(new UniversalFeedEndpoint(endpointUrl))
    {
    }

    public UniversalFeedClient(UniversalFeedEndpoint endpoint) : this(endpoint, null)
    {
    }

    public UniversalFeedClient(UniversalFeedEndpoint endpoint, DefaultApiTransport transport)
    {
        this.Endpoint = endpoint ?? throw new ArgumentNullException(nameof(endpoint));
        this.transport = transport;
    }

    public UniversalFeedEndpoint Endpoint { get; }

    /// <summary>Every version of every package in the feed.</summary>
    public async Task<IReadOnlyList<RemoteUniversalPackageVersion>> ListPackageVersionsAsync(CancellationToken cancellationToken = default)
    {
        var array = await this.GetJsonAsync<JArray>("versions", cancellationToken).ConfigureAwait(false);
        return array.OfType<JObject>().Select(o => new RemoteUniversalPackageVersion(o)).ToList();
    }

    /// <summary>The versions of one package, newest first as the feed lists them; at most <paramref name="top"/> when set.</summary>
    public async Task<IReadOnlyList<RemoteUniversalPackageVersion>> ListPackageVersionsAsync(UniversalPackageId id, bool includePreReleases, int? top = null, CancellationToken cancellationToken = default)
    {
        if (id == null)
            throw new ArgumentNullException(nameof(id));
        var query = "versions?" + IdQuery(id) + "&includePrerelease=" + (includePreReleases ? "true" : "false");
        if (top.HasValue)
            query += "&count=" + top.Value;
        var array = await this.GetJsonAsync<JArray>(query, cancellationToken).ConfigureAwait(false);
        return array.OfType<JObject>().Select(o => new RemoteUniversalPackageVersion(o)).ToList();
    }

    /// <summary>The same as the other overload, under the parameter name one caller uses.</summary>
    public Task<IReadOnlyList<RemoteUniversalPackageVersion>> ListPackageVersionsAsync(UniversalPackageId id, bool includePrerelease, int top, CancellationToken cancellationToken)
        => this.ListPackageVersionsAsync(id, includePrerelease, (int?)top, cancellationToken);

    /// <summary>One version of a package, or null when the feed does not have it.</summary>
    public async Task<RemoteUniversalPackageVersion> GetPackageVersionAsync(UniversalPackageId id, UniversalPackageVersion version, bool includeFileList = false, CancellationToken cancellationToken = default)
    {
        if (id == null)
            throw new ArgumentNullException(nameof(id));
        if (version == null)
            throw new ArgumentNullException(nameof(version));
        var query = "versions?" + IdQuery(id) + "&version=" + Uri.EscapeDataString(version.ToString());
        if (includeFileList)
            query += "&includeFileList=true";
        var token = await this.GetJsonAsync<JToken>(query, cancellationToken).ConfigureAwait(false);
        var obj = token as JObject ?? (token as JArray)?.OfType<JObject>().FirstOrDefault();
        return obj == null ? null : new RemoteUniversalPackageVersion(obj);
    }

    public async Task<IReadOnlyList<RemoteUniversalPackage>> SearchPackagesAsync(string searchTerm, CancellationToken cancellationToken = default)
    {
        var array = await this.GetJsonAsync<JArray>("search?term=" + Uri.EscapeDataString(searchTerm ?? string.Empty), cancellationToken).ConfigureAwait(false);
        return array.OfType<JObject>().Select(o => new RemoteUniversalPackage(o)).ToList();
    }

    /// <summary>The package file of a version (the latest when <paramref name="version"/> is null), or null when the feed does not have it.</summary>
    public async Task<Stream> GetPackageStreamAsync(UniversalPackageId id, UniversalPackageVersion version, CancellationToken cancellationToken = default)
    {
        if (id == null)
            throw new ArgumentNullException(nameof(id));
        var path = "download/" + EscapeId(id) + "/" + (version == null ? "?latest" : Uri.EscapeDataString(version.ToString()));
        try
        {
            return await this.GetStreamAsync(path, cancellationToken).ConfigureAwait(false);
        }
        catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
        {
            return null;
        }
    }

    /// <summary>One file inside a package version; a missing file is an HTTP 404 error.</summary>
    public Task<Stream> GetPackageFileStreamAsync(UniversalPackageId id, UniversalPackageVersion version, string filePath, CancellationToken cancellationToken = default)
    {
        if (id == null)
            throw new ArgumentNullException(nameof(id));
        if (version == null)
            throw new ArgumentNullException(nameof(version));
        if (string.IsNullOrEmpty(filePath))
            throw new ArgumentNullException(nameof(filePath));
        var path = "download-file/" + EscapeId(id) + "/" + Uri.EscapeDataString(version.ToString()) + "?path=" + Uri.EscapeDataString(filePath.Replace('\\', '/').TrimStart('/'));
        return this.GetStreamAsync(path, cancellationToken);
    }

    /// <summary>Uploads a package file (a zip with upack.json) to the feed.</summary>
    public async Task UploadPackageAsync(Stream stream, CancellationToken cancellationToken = default)
    {
        if (stream == null)
            throw new ArgumentNullException(nameof(stream));
        var uri = new Uri(this.Endpoint.Uri, "upload");
        if (this.transport?.HttpClientFactory != null)
        {
            using var request = this.CreateHttpRequest(HttpMethod.Put, uri);
            request.Content = new StreamContent(stream);
            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/zip");
            using var response = await this.transport.HttpClientFactory(uri).SendAsync(request, cancellationToken).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return;
        }

        var webRequest = this.CreateWebRequest(uri);
        webRequest.Method = "PUT";
        webRequest.ContentType = "application/zip";
        webRequest.AllowWriteStreamBuffering = false;
        webRequest.SendChunked = true;
        using (cancellationToken.Register(webRequest.Abort))
        {
            using (var requestStream = await webRequest.GetRequestStreamAsync().ConfigureAwait(false))
                await stream.CopyToAsync(requestStream, 81920, cancellationToken).ConfigureAwait(false);
            using var webResponse = await webRequest.GetResponseAsync().ConfigureAwait(false);
        }
    }

    private static string IdQuery(UniversalPackageId id)
    {
        var q = "name=" + Uri.EscapeDataString(id.Name);
        if (!string.IsNullOrEmpty(id.Group))
            q = "group=" + Uri.EscapeDataString(id.Group) + "&" + q;
        return q;
    }

    private static string EscapeId(UniversalPackageId id)
    {
        var name = Uri.EscapeDataString(id.Name);
        if (string.IsNullOrEmpty(id.Group))
            return name;
        return string.Join("/", id.Group.Split('/').Select(Uri.EscapeDataString)) + "/" + name;
    }

    private async Task<T> GetJsonAsync<T>(string relativeUrl, CancellationToken cancellationToken) where T : JToken
    {
        using var stream = await this.GetStreamAsync(relativeUrl, cancellationToken).ConfigureAwait(false);
        using var reader = new JsonTextReader(new StreamReader(stream, PrivobexLib.UTF8Encoding)) { DateParseHandling = DateParseHandling.DateTimeOffset };
        var token = await JToken.LoadAsync(reader, cancellationToken).ConfigureAwait(false);
        return token as T ?? throw new InvalidDataException("The feed answered with JSON of an unexpected shape.");
    }

    private async Task<Stream> GetStreamAsync(string relativeUrl, CancellationToken cancellationToken)
    {
        var uri = new Uri(this.Endpoint.Uri, relativeUrl);
        if (this.transport?.HttpClientFactory != null)
        {
            var request = this.CreateHttpRequest(HttpMethod.Get, uri);
            var response = await this.transport.HttpClientFactory(uri).SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                request.Dispose();
                throw new HttpRequestException($"The feed answered {(int)response.StatusCode} ({response.ReasonPhrase}) to {uri}.");
            }
            return await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        var webRequest = this.CreateWebRequest(uri);
        using (cancellationToken.Register(webRequest.Abort))
        {
            var webResponse = await webRequest.GetResponseAsync().ConfigureAwait(false);
            return webResponse.GetResponseStream();
        }
    }

    private HttpRequestMessage CreateHttpRequest(HttpMethod method, Uri uri)
    {
        var request = new HttpRequestMessage(method, uri);
        var auth = this.Endpoint.GetBasicAuthorization();
        if (auth != null)
            request.Headers.TryAddWithoutValidation("Authorization", auth);
        return request;
    }

    private HttpWebRequest CreateWebRequest(Uri uri)
    {
        var request = WebRequest.CreateHttp(uri);
        request.UserAgent = PrivobexLib.ApplicationName + "/" + PrivobexLib.ApplicationVersion;
        request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
        var auth = this.Endpoint.GetBasicAuthorization();
        if (auth != null)
            request.Headers[HttpRequestHeader.Authorization] = auth;
        else if (this.Endpoint.UseDefaultCredentials)
            request.UseDefaultCredentials = true;
        return request;
    }
}
