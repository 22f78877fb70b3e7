using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.SecureResources;
using Privobex.UPack;
using Privobex.UPack.Net;

namespace Privobex.BuildMaster.Packages;

/// <summary>
/// A client used to retrieve package information from a remote ProGet server.
/// </summary>
/// <remarks>
/// This client does not extend <see cref="PackageClientBase"/> purposefully, as it would add quite a lot
/// of API, and this class @is considered decrepit.
/// </remarks>
public sealed class DecrepitProGetClient
{
    /// <summary>
    /// Creates a new instance of the ProGet client.
    /// </summary>
    /// <param name="packageSourceName">Name of the package source.</param>
    /// <param name="context">The resolution context.</param>
    public DecrepitProGetClient(string packageSourceName, ICredentialResolutionContext context)
        : this(ResolvePackageSource(packageSourceName, context), context)
    {
    }
    /// <summary>
    /// Creates a new instance of the ProGet client.
    /// </summary>
    /// <param name="sourceInfo">Secure feed source to use when connecting to ProGet.</param>
    public DecrepitProGetClient(SecureResources sourceInfo)
        : this(
            sourceInfo, 
            new CredentialResolutionContext(null, null)
        )
    {
    }

    /// <summary>
    /// Gets the UPack feed client.
    /// </summary>
    public UniversalFeedClient UpackFeed { get; }

    public SecureResources PackageSourceData { get; }

    /// <summary>
    /// Asynchronously retrieve information about the specified package (title, description, etc).
    /// </summary>
    /// <param name="fullName">The full name of the package to retrieve.</param>
    /// <param name="version">The version of the package to retrieve.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Package details.</returns>
    public Task<RemoteUniversalPackageVersion> GetPackageInfoAsync(string fullName, string version, CancellationToken cancellationToken)
    {
        // Both strings are parsed before any request is sent, so a malformed name or version fails
        // here rather than at the feed.
        return GetPackageInfoAsync(
            UniversalPackageId.Parse(fullName), 
            UniversalPackageVersion.Parse(version), 
            cancellationToken
        );
    }
    /// <summary>
    /// Asynchronously retrieve information about the specified package (title, description, etc).
    /// </summary>
    /// <param name="upackId">The UPack name of the package to retrieve.</param>
    /// <param name="upackVersion">The UPack version of the package to retrieve.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Package details.</returns>
    public Task<RemoteUniversalPackageVersion> GetPackageInfoAsync(UniversalPackageId upackId, UniversalPackageVersion upackVersion, CancellationToken cancellationToken)
    {
        // The false argument is passed through unchanged to the feed client.
        return this.UpackFeed.GetPackageVersionAsync(upackId, upackVersion, false, cancellationToken);
    }

    /// <summary>
    /// Every public constructor ends here; the source must wrap a universal package source, and a
    /// null context is rejected after that type check.
    /// </summary>
    private DecrepitProGetClient(SecureResources sourceInfo, ICredentialResolutionContext context)
    {
        ArgumentNullException.ThrowIfNull(sourceInfo);

        if (sourceInfo.Resource is not UniversalPackageSource uni)
            throw new ArgumentOutOfRangeException(nameof(sourceInfo), "Not a Universal Package Source");

        ArgumentNullException.ThrowIfNull(context);

        this.PackageSourceData = sourceInfo;

        // Each request gets its HTTP client from the SDK factory rather than a shared default.
        var transport = new DefaultApiTransport()
        {
            HttpClientFactory = r => SDK.CreateHttpClient()
        };

        // When a credential name is set but resolves to neither token nor user/password
        // credentials, the feed is contacted anonymously.
        if (sourceInfo.Credential_Name != null)
        {
            var credentials = SecureCredentials.TryCreate(sourceInfo.Credential_Name, context);
            if (credentials is TokenCredentials token)
            {
                // Token sign-in sends the fixed user name "api" with the token as the password.
                this.UpackFeed = new UniversalFeedClient(
                    new UniversalFeedEndpoint(
                        new Uri(uni.ApiEndpointUrl),
                        "api",
                        token.Token
                    ),
                    transport
                );
            }
            else if (credentials is UsernamePasswordCredentials upw)
            {
                // The user name is asserted non-null here; the password is passed through as it
                // is.
                this.UpackFeed = new UniversalFeedClient(
                    new UniversalFeedEndpoint(
                        new Uri(uni.ApiEndpointUrl),
                        upw.UserName!,
                        upw.Password
                    ),
                    transport
                );
            }
            else
            {
                this.UpackFeed = new UniversalFeedClient(new UniversalFeedEndpoint(uni.ApiEndpointUrl), transport);
            }
        }
        else
        {            
            // With no credential name the feed is contacted anonymously.
            this.UpackFeed = new UniversalFeedClient(new UniversalFeedEndpoint(uni.ApiEndpointUrl), transport);
        }
    }

    /// <summary>
    /// Accepts "name" or "global::name"; the global prefix drops the application scope so only
    /// global resources can match.
    /// </summary>
    private static SecureResources ResolvePackageSource(string resourceName, ICredentialResolutionContext context)
    {
        if (string.IsNullOrEmpty(resourceName))
            throw new ArgumentNullException(nameof(resourceName));

        ArgumentNullException.ThrowIfNull(context);

        int? appId = context.ApplicationId;

        // Empty entries are removed, so "global::" yields one part and "a::::b" yields two.
        var parts = resourceName.Split("::", StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 2)
            throw new ArgumentOutOfRangeException(nameof(resourceName), $"\"{resourceName}\" is an invalid resource name");
        else if (parts.Length == 2)
        {
            // The prefix comparison ignores case, so "GLOBAL::feed" is accepted.
            if (!string.Equals(parts[0], "global", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentOutOfRangeException(nameof(resourceName), $"\"global\" is the only permitted first-part of \"{resourceName}\"");

            resourceName = parts[1];
            appId = null;
        }

        // With appId null only global rows match; otherwise an application row outranks a global
        // row with the same name, for example app 5 "feed" wins over global "feed".
        var resource = DB.SecureResources_GetSecureResources()
            .Where(c => c.SecureResource_Name.Equals(resourceName, StringComparison.OrdinalIgnoreCase) && (c.Application_Id == null || c.Application_Id == appId))
            // prioritize application resources over global ones
            .OrderBy(c => c.Application_Id != null ? 0 : 1)
            .FirstOrDefault();

        // An unknown name throws rather than returning null, so callers always receive a resource.
        if (resource == null)
            throw new InvalidOperationException($"The specified resource (\"{resourceName}\") were not found.");

        return resource;
    }
}
