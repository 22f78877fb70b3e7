// Replacement for the maker's SDK library: only the members this product calls.
using System.Net;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Threading;
using Privobex.DependencyScan;

namespace Privobex.ProGet;

/// <summary>Client of a package server's HTTP API (feeds, project builds, SBOM import, health).</summary>
public sealed class ProGetClient
{
    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase, DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };
    private readonly string apiKey;
    private readonly string userName;
    private readonly string password;

    public ProGetClient(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
            throw new ArgumentNullException(nameof(url));
        this.Url = url.TrimEnd('/') + "/";
    }
    public ProGetClient(string url, string apiKey)
        : this(url)
    {
        this.apiKey = AH.NullIf(apiKey, string.Empty);
    }
    public ProGetClient(string url, SecureString apiKey)
        : this(url, AH.Unprotect(apiKey))
    {
    }
    public ProGetClient(string url, string userName, string password)
        : this(url)
    {
        this.userName = userName;
        this.password = password;
    }
    public ProGetClient(string url, string userName, SecureString password)
        : this(url)
    {
        this.userName = userName;
        this.password = AH.Unprotect(password);
    }

    public string Url { get; }

    public async Task<InstanceHealth> GetInstanceHealthAsync(CancellationToken cancellationToken = default)
        => await this.GetJsonAsync<InstanceHealth>("health", cancellationToken).ConfigureAwait(false);

    public async IAsyncEnumerable<ProGetFeed> ListFeedsAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var feeds = await this.GetJsonAsync<List<ProGetFeed>>("api/management/feeds/list", cancellationToken).ConfigureAwait(false);
        foreach (var feed in feeds ?? [])
            yield return feed;
    }

    /// <summary>The build of the project; null when the server has none.</summary>
    public async Task<ProjectBuild> GetBuildAsync(string project, string version, CancellationToken cancellationToken = default)
    {
        try
        {
            return await this.GetJsonAsync<ProjectBuild>("api/sca/builds?project=" + Uri.EscapeDataString(project ?? string.Empty) + "&version=" + Uri.EscapeDataString(version ?? string.Empty), cancellationToken).ConfigureAwait(false);
        }
        catch (ProGetApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public Task CreateOrUpdateBuildAsync(CreateOrUpdateBuildOptions options, CancellationToken cancellationToken = default)
    {
        if (options == null)
            throw new ArgumentNullException(nameof(options));
        return this.SendAsync(HttpMethod.Post, "api/sca/builds", new StringContent(JsonSerializer.Serialize(options, Json), Encoding.UTF8, "application/json"), cancellationToken);
    }

    /// <summary>Imports the scanned dependencies as a CycloneDX bill of materials of the consumer.</summary>
    public Task PublishSbomAsync(IEnumerable<ScannedProject> projects, PackageConsumer consumer, string consumerType, string packageType, CancellationToken cancellationToken = default)
    {
        if (consumer == null)
            throw new ArgumentNullException(nameof(consumer));
        var components = (projects ?? []).SelectMany(p => p.Dependencies)
            .GroupBy(d => d.PUrl)
            .Select(g => g.First())
            .Select(d => new Dictionary<string, object>
            {
                ["type"] = "library",
                ["group"] = string.IsNullOrEmpty(d.Group) ? null : d.Group,
                ["name"] = d.Name,
                ["version"] = d.Version,
                ["purl"] = d.PUrl
            }.Where(p => p.Value != null).ToDictionary(p => p.Key, p => p.Value))
            .ToList();
        var bom = new Dictionary<string, object>
        {
            ["bomFormat"] = "CycloneDX",
            ["specVersion"] = "1.4",
            ["version"] = 1,
            ["metadata"] = new Dictionary<string, object>
            {
                ["component"] = new Dictionary<string, object> { ["type"] = consumerType ?? "application", ["name"] = consumer.Name, ["version"] = consumer.Version }
            },
            ["components"] = components
        };
        return this.SendAsync(HttpMethod.Post, "api/sca/import", new StringContent(JsonSerializer.Serialize(bom, Json), Encoding.UTF8, "application/json"), cancellationToken);
    }

    private async Task<T> GetJsonAsync<T>(string path, CancellationToken cancellationToken)
    {
        var text = await this.SendAsync(HttpMethod.Get, path, null, cancellationToken).ConfigureAwait(false);
        return string.IsNullOrWhiteSpace(text) ? default : JsonSerializer.Deserialize<T>(text, Json);
    }

    private async Task<string> SendAsync(HttpMethod method, string path, HttpContent content, CancellationToken cancellationToken)
    {
        using var client = PrivobexSdkConfig.IsInitialized ? SDK.CreateHttpClient() : new HttpClient();
        using var request = new HttpRequestMessage(method, this.Url + path) { Content = content };
        if (this.apiKey != null)
            request.Headers.Add("X-ApiKey", this.apiKey);
        else if (this.userName != null)
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(this.userName + ":" + this.password)));
        using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
        var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new ProGetApiException(response.StatusCode, $"{method} {path} failed ({(int)response.StatusCode}): {body}");
        return body;
    }
}
