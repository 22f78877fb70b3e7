/*
 * Gives access to a universal package feed, built either from package source info or from a secure
 * resource name resolved against the current application. The constructor picks token,
 * username/password or anonymous access from the source's credential. GetRompPackInfoAsync fetches
 * a package's metadata and then three optional files. A missing file is treated as absent, and
 * other HTTP errors on the JSON files become RompExceptions. Two static helpers handle a fixed
 * templates source: one registers it in the database if no resource of that name exists, and the
 * other builds a client for it, giving null on any failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static Privobex.BuildMaster.Data.DB;
using Privobex.Extensibility.Credentials;
using Privobex.Extensions.Credentials;
using Privobex.Extensions.SecureResources;
using Privobex.Serialization;
using Privobex.UPack;
using Privobex.UPack.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privobex.BuildMaster.Packages
{
    public sealed class ProGetClient
    {
        private const string TemplatesSourceUrl = "https://packages.example/upack/BuildMasterTemplates/";
        private const string TemplatesDisplayUrl = "https://packages.example/feeds/BuildMasterTemplates/$PackageId/$PackageVersion";
        /// <summary>
        /// The same name is used to register the templates resource in EnsureTemplatesSourceAsync
        /// and to look it up in TryCreateTemplatesSourceAsync, so the two must stay in step.
        /// </summary>
        private const string TemplatesSourceName = "Templates";

        public UniversalFeedClient UpackFeed { get; }
        public SDK.PackageSourceInfo PackageSourceData { get; }

        public ProGetClient(string packageSourceName) : this(packageSourceName, new CredentialResolutionContext(null, null))
        {
        }
        /// <summary>
        /// The name is resolved to source info first, and the same context is then reused for
        /// credential lookup in the main constructor.
        /// </summary>
        public ProGetClient(string packageSourceName, ICredentialResolutionContext context) : this(ResolvePackageSource(packageSourceName, context), context)
        {
        }
        public ProGetClient(SDK.PackageSourceInfo sourceInfo) : this(sourceInfo, new CredentialResolutionContext(null, null))
        {
        }
        /// <summary>
        /// Checks run in order: null source, then non-universal package type, then null context, so
        /// an unsuitable source is rejected before the context is examined.
        /// </summary>
        public ProGetClient(SDK.PackageSourceInfo sourceInfo, ICredentialResolutionContext context)
        {
            if (sourceInfo == null)
                throw new ArgumentNullException(nameof(sourceInfo));
            if (sourceInfo.PackageType != Privobex.Extensibility.Operations.AttachedPackageType.UniversalPackage)
                throw new ArgumentOutOfRangeException("Not a Universal Package Source", nameof(sourceInfo));
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            this.PackageSourceData = sourceInfo;

            if (sourceInfo.ResourceInfo.CredentialName != null)
            {
                var credentials = SecureCredentials.TryCreate(sourceInfo.ResourceInfo.CredentialName, context);
                if (credentials is TokenCredentials tc)
                {
                    // The token is passed with the fixed user name "api" in place of a real user
                    // name.
                    this.UpackFeed = new UniversalFeedClient(new UniversalFeedEndpoint(new Uri(sourceInfo.FeedUrl), "api", tc.Token));
                    // Each credential branch returns at once so the anonymous assignment below
                    // does not overwrite the feed client.
                    return;
                }
                else if (credentials is UsernamePasswordCredentials upc)
                {
                    this.UpackFeed = new UniversalFeedClient(new UniversalFeedEndpoint(new Uri(sourceInfo.FeedUrl), upc.UserName, upc.Password));
                    return;
                }
                // A credential that cannot be resolved or used falls back to anonymous access.
                this.UpackFeed = new UniversalFeedClient(sourceInfo.FeedUrl);
            }
            else
            {
                this.UpackFeed = new UniversalFeedClient(sourceInfo.FeedUrl);
            }
        }
        /// <summary>
        /// The constructor runs synchronously, so a missing resource, a wrong package type or a
        /// credential failure is caught here and gives a completed task holding null rather than a
        /// faulted task.
        /// </summary>
        public static Task<ProGetClient> TryCreateTemplatesSourceAsync()
        {
            try
            {
                return Task.FromResult(new ProGetClient(TemplatesSourceName));
            }
            catch
            {
                return Task.FromResult<ProGetClient>(null);
            }
        }
        /// <summary>
        /// Returns early if any resource with the templates name exists, whatever its content, so
        /// calling this repeatedly creates the resource at most once.
        /// </summary>
        public static async Task EnsureTemplatesSourceAsync()
        {
            using (var db = new Context())
            {
                var existing = await db.SecureResources_GetSecureResourceByNameAsync(TemplatesSourceName);
                if (existing != null)
                    return;

                await db.SecureResources_CreateOrUpdateSecureResourceAsync(
                    TemplatesSourceName,
                    "Application templates for creating new applications",
                    null,
                    Persistence.SerializeToPersistedObjectXml(new UniversalPackageSource { ApiEndpointUrl = TemplatesSourceUrl })
                ).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Both strings are parsed before the feed is contacted, so a malformed name or version
        /// fails without any network call.
        /// </summary>
        public Task<RompPackInfo> GetRompPackInfoAsync(string fullName, string version, CancellationToken cancellationToken)
        {
            return this.GetRompPackInfoAsync(UniversalPackageId.Parse(fullName), UniversalPackageVersion.Parse(version), cancellationToken);
        }
        public async Task<RompPackInfo> GetRompPackInfoAsync(UniversalPackageId upackId, UniversalPackageVersion upackVersion, CancellationToken cancellationToken)
        {
            // Metadata is fetched first and is not guarded, so a missing package or a feed error
            // ends the whole call here.
            var package = await this.UpackFeed.GetPackageVersionAsync(upackId, upackVersion).ConfigureAwait(false);
            string installScript;
            try
            {
                using (var content = await this.UpackFeed.GetPackageFileStreamAsync(upackId, upackVersion, "install.otter", cancellationToken).ConfigureAwait(false))
                using (var reader = new StreamReader(content, PrivobexLib.UTF8Encoding))
                {
                    installScript = await reader.ReadToEndAsync().ConfigureAwait(false);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
            {
                installScript = null;
            }

            // Keys ignore case, so if the JSON holds both "Name" and "name", the later property
            // overwrites the earlier one.
            var packageVariables = new Dictionary<string, PackageVariable>(StringComparer.OrdinalIgnoreCase);
            try
            {
                JObject variables;
                using (var content = await this.UpackFeed.GetPackageFileStreamAsync(upackId, upackVersion, "packageVariables.json", cancellationToken).ConfigureAwait(false))
                using (var reader = new StreamReader(content, PrivobexLib.UTF8Encoding))
                using (var jr = new JsonTextReader(reader))
                {
                    variables = JObject.Load(jr);
                }

                foreach (var p in variables.Properties())
                {
                    packageVariables[p.Name] = new PackageVariable(p.Value);
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
            {
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse webResponse)
            {
                // A non-404 HTTP error is reported with the response body as text. A WebException
                // without an HTTP response, and JSON parse failures, are not caught here and
                // propagate as they are.
                var response = await ReadResponseAsTextAsync(webResponse).ConfigureAwait(false);
                throw new RompException("Invalid packageVariables.json file: " + response, ex);
            }

            // Entries are keyed by type and name joined with "::", ignoring case. For example,
            // type "Token" and name "Deploy" give "Token::Deploy", and a later entry with the same
            // pair replaces the earlier one.
            var packageCredentials = new Dictionary<string, PackageCredentials>(StringComparer.OrdinalIgnoreCase);
            try
            {
                JArray credentials;
                using (var content = await this.UpackFeed.GetPackageFileStreamAsync(upackId, upackVersion, "packageCredentials.json", cancellationToken).ConfigureAwait(false))
                using (var reader = new StreamReader(content, PrivobexLib.UTF8Encoding))
                using (var jr = new JsonTextReader(reader))
                {
                    credentials = JArray.Load(jr);
                }

                foreach (var token in credentials)
                {
                    // Every array element must be an object; a string or number element aborts the
                    // whole read, and this RompException is not caught by the WebException filters
                    // below.
                    var c = token as JObject;
                    if (c == null)
                        throw new RompException("Invalid token in packageCredentials.json file.");

                    var cred = new PackageCredentials(c);
                    packageCredentials[cred.Type + "::" + cred.Name] = cred;
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse { StatusCode: HttpStatusCode.NotFound })
            {
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse webResponse)
            {
                var response = await ReadResponseAsTextAsync(webResponse).ConfigureAwait(false);
                throw new RompException("Invalid packageCredentials.json file: " + response, ex);
            }

            // The install script may be null and either dictionary may be empty when the package
            // lacks the matching file.
            return new RompPackInfo(package, packageVariables, packageCredentials, installScript);
        }

        /// <summary>
        /// Disposes the response it is given, so callers must not use it afterwards.
        /// </summary>
        private static async Task<string> ReadResponseAsTextAsync(WebResponse response)
        {
            using (response)
            using (var stream = response.GetResponseStream())
            using (var reader = new StreamReader(stream, PrivobexLib.UTF8Encoding))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }
        private static SDK.PackageSourceInfo ResolvePackageSource(string resourceName, ICredentialResolutionContext context)
        {
            if (string.IsNullOrEmpty(resourceName))
                throw new ArgumentNullException(nameof(resourceName));
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            int? applicationId = context.ApplicationId;

            // Splitting on "::" with empty entries dropped gives: "global::Feed" becomes
            // ["global","Feed"]; "Feed" and "::Feed" both become ["Feed"]; "a::b::c" is rejected
            // below.
            var parts = resourceName.Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 2)
                throw new ArgumentOutOfRangeException("\"" + resourceName + "\" is an invalid resource name", nameof(resourceName));

            if (parts.Length == 2)
            {
                if (!string.Equals(parts[0], "global", StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentOutOfRangeException("\"global\" is the only permitted first-part of \"" + resourceName + "\"", nameof(resourceName));

                resourceName = parts[1];
                // With no application id, only resources whose ApplicationId is null can match, so
                // a global-qualified name never picks an application-scoped resource.
                applicationId = null;
            }

            // Matches the name ignoring case, among global resources and those of the context's
            // application; the ordering puts application-scoped matches first, so an application
            // resource named "Feed" shadows a global "Feed".
            var secureResource = SDK.GetSecureResources()
                .Where(c => c.Name.Equals(resourceName, StringComparison.OrdinalIgnoreCase) && (c.ApplicationId == null || c.ApplicationId == applicationId))
                .OrderBy(c => c.ApplicationId != null ? 0 : 1)
                .FirstOrDefault();

            if (secureResource == null)
                throw new InvalidOperationException("The specified resource (\"" + resourceName + "\") were not found.");

            // The resource's package type is not checked here; the main constructor rejects it if
            // it is not a universal package source.
            return new SDK.PackageSourceInfo(secureResource);
        }
    }
}
