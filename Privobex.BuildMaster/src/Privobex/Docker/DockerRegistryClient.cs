using System.Net.Http.Headers;
using Privobex.Extensions.Credentials;

namespace Privobex.Docker;

/// <summary>
/// Utility for interacting with v2 Docker registries
/// https://docs.docker.com/registry/spec/api/
/// </summary>
public sealed class DockerRegistryClient
{
    private readonly HttpClient httpClient;

    /// <summary>
    /// Creates a new DockerRegistryClient client for interacting with the specified Docker registry URL.
    /// </summary>
    /// <param name="registryUrl">The Docker registry URL, such as "https://registry-1.docker.io".</param>
    /// <param name="credentials">Optional <see cref="UsernamePasswordCredentials"/> used to authenticate against the specified Docker registry URL.</param>
    public DockerRegistryClient(string registryUrl, UsernamePasswordCredentials? credentials = null)
    {
        ArgumentNullException.ThrowIfNullOrEmpty(registryUrl);

        this.httpClient = SDK.CreateHttpClient();

        this.httpClient.BaseAddress = new Uri(registryUrl.EndsWith('/') ? registryUrl : registryUrl + '/');

        // The header is set once on this client, so every request it sends carries the same Basic
        // credentials.
        if (credentials != null)
        {
            // If credentials/username are specified, just use Basic authentication.
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                "Basic",
                Convert.ToBase64String(PrivobexLib.UTF8Encoding.GetBytes($"{credentials.UserName}:{AH.Unprotect(credentials.Password)}"))
            );
        }
    }

    /// <summary>
    /// Asynchronously streams all tag info for a Docker repository.
    /// </summary>
    /// <param name="repositoryName">The name of the Docker repository to fetch tag info for.</param>
    /// <param name="cancellationToken">Optional <c>CancellationToken</c> for cancelling remote operation.</param>
    /// <returns><c>IEnumerable</c> of <see cref="DockerRegistryTagInfo"/> for the corresponding tags in the repository.</returns>
    public async IAsyncEnumerable<DockerRegistryTagInfo> GetRepositoryTagsAsync(string repositoryName, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNullOrEmpty(repositoryName);

        // NOTE: By default, the response object looks like this:
        //
        // {"name":"privobex/proget","tags":["5.3.8","latest"]}
        //
        // ... but ProGet version 5.3.14 and onward can return extra metadata (like Label schema)
        // by including a special HTTP header. This should be harmless for other registries to include.

        using var request = new HttpRequestMessage(HttpMethod.Get, "v2/" + Uri.EscapeUriString(repositoryName) + "/tags/list");
        // Registries that return extended metadata send "tags" as an object keyed by tag name
        // rather than as an array of strings.
        request.Headers.Add("X-ProGet-ExtendedDockerApi", "true");

        // ResponseHeadersRead lets the status be checked before the body is read, and the body is
        // then parsed from the stream rather than from a buffered copy.
        using (var response = await this.httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();

            using (var stream = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false))
            using (var json = await System.Text.Json.JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken).ConfigureAwait(false))
            {
                // An empty body object, or one with no "tags" property, yields no tags and raises
                // no error. A null or other non-array, non-object "tags" value does the same.
                if (json.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object && json.RootElement.TryGetProperty("tags", out var tagsElemment))
                {
                    if (tagsElemment.ValueKind == System.Text.Json.JsonValueKind.Array) // return all "tags"
                    {
                        foreach (var tagElement in tagsElemment.EnumerateArray())
                        {
                            // Array entries that are not strings, such as null, are skipped, so
                            // the non-null assertion on GetString holds.
                            if (tagElement.ValueKind != System.Text.Json.JsonValueKind.String) continue;
                            yield return new DockerRegistryTagInfo(tagElement.GetString()!);
                        }
                    }
                    else if (tagsElemment.ValueKind == System.Text.Json.JsonValueKind.Object) // get inner "name" and "tags"
                    {
                        // Each property name is taken as the tag and its value is read for
                        // optional "digest" and "created" fields. If the value is not a JSON
                        // object, TryGetProperty throws instead of skipping the tag.
                        foreach (var outerTagElement in tagsElemment.EnumerateObject())
                        {
                            // ProGet's Docker Registry has extended metadata
                            string? digest = null;
                            if (outerTagElement.Value.TryGetProperty("digest", out var digestElment) && digestElment.ValueKind == System.Text.Json.JsonValueKind.String)
                                digest = digestElment.GetString();

                            DateTime? createdDate = null;
                            // A "created" value that is not an ISO 8601 date string leaves
                            // CreatedDate null instead of failing the whole listing.
                            if (outerTagElement.Value.TryGetProperty("created", out var createdElement) && createdElement.TryGetDateTime(out var createdDateTime))
                                createdDate = createdDateTime;

                            yield return new DockerRegistryTagInfo(outerTagElement.Name, Digest: digest, CreatedDate: createdDate);
                        }
                    }
                }
            }
        }
    }
}

/// <summary>
/// Digest and CreatedDate are null when the registry returns only tag names.
/// </summary>
public sealed record DockerRegistryTagInfo(
    string Name,
    string? Digest = null,
    DateTime? CreatedDate = null
);
