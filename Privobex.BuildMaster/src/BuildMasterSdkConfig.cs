/*
 * Supplies the product-specific settings and data lookups that the shared Privobex SDK
 * configuration asks for, using BuildMaster's database, caches, licensing state and the current
 * HTTP request. Initialize must run before anything else: it stores the HTTP client factory and
 * registers a nested Config instance with PrivobexSdkConfig. Once it has run, later calls do
 * nothing. Most of Config's overrides query DB or a cache and map the rows into SDK info records.
 * Raft lookups work out the application from an optional context, and both CreateHttpClient
 * overloads go through one shared helper that depends on the stored factory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Privobex.BuildMaster.Artifacts;
using Privobex.BuildMaster.Configuration;
using Privobex.BuildMaster.Data;
using static Privobex.BuildMaster.Data.Domains;
using Privobex.BuildMaster.Data.Tables;
using Privobex.BuildMaster.Docker;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.Licensing;
using Privobex.BuildMaster.Rafts;
using Privobex.BuildMaster.Security;
using Privobex.BuildMaster.Web.Security;
using Privobex.Configuration;
using Privobex.Data;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.UserDirectories;
using Privobex.Licensing;
using Privobex.Security;
using Privobex.Web;
using SDK = Privobex.BuildMaster.Extensibility.Configurations.BuildMaster.IBuildMasterSdkConfig;

namespace Privobex.BuildMaster
{
    public static partial class BuildMasterSdkConfig
    {
        /// <summary>
        /// Key used to read the current user object from the request's Items collection in
        /// GetCurrentUser, so any code that stores the user there must use this same string.
        /// </summary>
        public const string UserKey = "BuildMasterUserInfo";

        /// <summary>
        /// Set by the first Initialize call, so the first factory passed in is kept and any later
        /// one is ignored.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// Stays null until Initialize runs. CreateHttpClientInternal dereferences it with the
        /// null-forgiving operator, so clients can only be created after initialization.
        /// </summary>
        private static IHttpClientFactory? httpClientFactory;

        public static void Initialize(IHttpClientFactory httpClientFactory)
        {
            if (!initialized)
            {
                // The factory is stored before the config is registered, so Config's client
                // methods can use it as soon as the SDK can reach them.
                BuildMasterSdkConfig.httpClientFactory = httpClientFactory;
                PrivobexSdkConfig.Initialize(new Config());
                initialized = true;
            }
        }

        /// <summary>
        /// When options is null or its flag is false, the factory's default client is used. Only an
        /// explicit true selects the client registered under the name "no-cert-check".
        /// </summary>
        private static HttpClient CreateHttpClientInternal(HttpClientCreationOptions? options)
        {
            var client = options?.IgnoreServerCertificateErrors == true
                ? httpClientFactory!.CreateClient("no-cert-check")
                : httpClientFactory!.CreateClient();

            // Clearing first drops any user-agent entries the factory may have added, so every
            // client sends exactly two tokens: the application name and version, then the OS
            // description.
            client.DefaultRequestHeaders.UserAgent.Clear();
            client.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue(PrivobexLib.ApplicationName, PrivobexLib.ApplicationVersion.ToString()));
            // With a single string argument, ProductInfoHeaderValue treats the text as a header
            // comment, which has to be wrapped in parentheses as shown here.
            client.DefaultRequestHeaders.UserAgent.Add(new System.Net.Http.Headers.ProductInfoHeaderValue($"({System.Environment.OSVersion})"));

            return client;
        }

        /// <summary>
        /// The instance handed to PrivobexSdkConfig by Initialize; every override answers an SDK
        /// question using BuildMaster data.
        /// </summary>
        public sealed class Config : PrivobexSdkConfig
        {
            public override string BaseUrl => BuildMasterConfig.System.BaseUrl;
            public override string ProductName => "BuildMaster";
            /// <summary>
            /// The version is read from the assembly that contains Factory, not from the
            /// application version used in the user-agent header.
            /// </summary>
            public override Version ProductVersion => typeof(Factory).Assembly.GetName().Version;
            public override Type SecuredTaskType => typeof(BuildMasterSecuredTask);
            public override string DefaultRaftName => "Default";
            /// <summary>
            /// Shared temp folder placed under the service temp path configured in system settings.
            /// </summary>
            public override string CommonTempPath => Path.Combine(BuildMasterConfig.System.ServiceTempPath, "CommonTemp");

            public override System.Net.Http.HttpClient CreateHttpClient() => CreateHttpClientInternal(null);
            
            public override System.Net.Http.HttpClient CreateHttpClient(HttpClientCreationOptions options) => CreateHttpClientInternal(options);

            /// <summary>
            /// A new checker is chosen on each call from the current license. A missing key, or any
            /// type other than free-for-open-source, gets the standard TaskChecker.
            /// </summary>
            public override ITaskChecker GetCurrentTaskChecker()
            {
                return LicensingInformation.Current.LicenseKey?.LicenseType == BuildMasterLicenseType.FreeForOpenSource
                    ? new FreeEditionTaskChecker()
                    : new TaskChecker();
            }

            /// <summary>
            /// Returns null outside a request, when no user was stored, or when the stored object
            /// is not an IUserDirectoryUser. Any exception thrown while reaching the context is
            /// also turned into null.
            /// </summary>
            public override IUserDirectoryUser? GetCurrentUser()
            {
                try
                {
                    return AhHttpContext.Current?.Items?[UserKey] as IUserDirectoryUser;
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Starts from the global application and narrows to the context's application only
            /// when the context is a BuildMaster context that carries an id.
            /// </summary>
            public override IEnumerable<SDK.RaftItemInfo> GetRaftItems(RaftItemType type, object? context)
            {
                var appId = ApplicationId.Global;
                if (context is IBuildMasterContext bmContext && bmContext.ApplicationId is not null)
                    appId = bmContext.ApplicationId.Value;

                // The source is disposed when the method returns, so ToList must run the query and
                // read each item's text before that happens. A lazy result would be enumerated
                // after disposal.
                using var source = new RaftItemSource(false);
                return source.GetAllItemsForContext(appId, type)
                    .Select(i => new SDK.RaftItemInfo(i.RaftItemId.ToAppRelativeId(appId), i.Name, i.Item.ItemType, i.Item.ReadAllText()))
                    .ToList();
            }

            public override SDK.RaftItemInfo? GetRaftItem(RaftItemType type, string? itemId, object? context)
            {
                var appId = ApplicationId.Global;
                if (context is IBuildMasterContext bmContext && bmContext.ApplicationId is not null)
                    appId = bmContext.ApplicationId.Value;

                using var source = new RaftItemSource(false);
                // The item is read for the resolved application. A lookup that finds nothing gives
                // null, not an exception.
                var item = source.GetItem(type, appId, itemId, null);
                return item.Exists ? new SDK.RaftItemInfo(item.RaftItemId.ToAppRelativeId(appId), item.Name, item.Item.ItemType, item.Item.ReadAllText()) : null;
            }

            /// <summary>
            /// In-memory settings win. Only when no setting matches is the configuration table
            /// scanned with a case-insensitive key match. The result is null when neither source
            /// has the key.
            /// </summary>
            public override string? GetConfigValue(string configKey)
            {
                var setting = AllSettings.GetSetting(configKey);
                if (setting != null)
                    return setting.Value?.ToString();

                var value = DB.Configuration_GetConfiguration()
                    .FirstOrDefault(c => c.Key_Name.Equals(configKey, StringComparison.OrdinalIgnoreCase));
                return value?.Value_Text;
            }

            private static SDK.CredentialsInfo GetCredentialsInfo(Credentials_Extended c)
            {
                return new SDK.CredentialsInfo(
                    c.Credential_Id,
                    c.LegacyResourceCredentialType_Name,
                    c.Credential_Name,
                    c.Configuration_Xml,
                    c.Environment_Id,
                    c.Application_Id
                );
            }

            private static SDK.SecureResourceInfo GetResourceInfo(SecureResources s)
            {
                return new SDK.SecureResourceInfo(
                    s.SecureResource_Id,
                    s.SecureResource_Name,
                    s.Application_Id,
                    s.Credential_Name,
                    s.Configuration_Xml,
                    s.ResourceType
                );
            }

            public override SDK.CredentialsInfo GetCredentialById(int id)
            {
                // An unknown id raises ArgumentOutOfRangeException instead of returning null,
                // unlike the name-based lookups below.
                Credentials_Extended c = DB.Credentials_GetCredential(id) ?? throw new ArgumentOutOfRangeException($"Credential (ID={id}) does not exist.", nameof(id));
                return GetCredentialsInfo(c);
            }

            public override SDK.SecureResourceInfo GetSecureResourceById(int id)
            {
                SecureResources s = DB.SecureResources_GetSecureResource(id) ?? throw new ArgumentOutOfRangeException($"Resource (ID={id}) does not exist.", nameof(id));
                return GetResourceInfo(s);
            }
            /// <summary>
            /// The database call runs now, but the mapping to info records is lazy and runs as the
            /// caller enumerates.
            /// </summary>
            public override IEnumerable<SDK.CredentialsInfo> GetCredentials()
            {
                return DB.Credentials_GetCredentials().Select(GetCredentialsInfo);
            }

            public override SDK.CredentialsInfo? GetCredentials(ICredentialResolutionContext context, string? name)
            {
                ArgumentNullException.ThrowIfNull(context, nameof(context));

                // A null or empty name returns null without querying the database. A null context
                // has already thrown.
                if (string.IsNullOrEmpty(name)) return null;

                // Lookup by name is scoped by the context's application and environment. The
                // credential type name is left null in this result, unlike GetCredentialById.
                var c = DB.Credentials_GetCredentialByName(name, context.ApplicationId, context.EnvironmentId);
                return c == null ? null : new SDK.CredentialsInfo(
                    c.Credential_Id,
                    null,
                    c.Credential_Name,
                    c.Configuration_Xml,
                    c.Environment_Id,
                    c.Application_Id
                );
            }


            public override IEnumerable<SDK.EnvironmentInfo> GetEnvironments()
            {
                // Every environment is reported with 0 as its third value.
                return DB.Environments_GetEnvironments().Select(e => new SDK.EnvironmentInfo(e.Environment_Id, e.Environment_Name, 0));
            }

            public override IEnumerable<SDK.ServerRoleInfo> GetServerRoles()
            {
                return DB.ServerRoles_GetServerRoles().Select(r => new SDK.ServerRoleInfo(r.ServerRole_Id, r.ServerRole_Name));
            }

            public override IEnumerable<SDK.ServerInfo> GetServers(bool includeInactive)
            {
                // The flag becomes a Y/N indicator for the stored procedure.
                return DB.Servers_GetServers(includeInactive ? YNIndicator.Yes : YNIndicator.No)
                    .Select(s => new SDK.ServerInfo(s.Server_Id, s.Server_Name, (bool)s.Active_Indicator));
            }

            public override IEnumerable<SDK.ServerInfo> GetServersInEnvironment(int environmentId)
            {
                // Servers are filtered by environment through the general search, and only its
                // Servers list is used.
                return DB.Servers_SearchServers(In_Environment_Id: environmentId).Servers
                    .Select(s => new SDK.ServerInfo(s.Server_Id, s.Server_Name, (bool)s.Active_Indicator));
            }

            public override IEnumerable<SDK.ServerInfo> GetServersInRole(int roleId)
            {
                return DB.Servers_SearchServers(Has_ServerRole_Id: roleId).Servers
                    .Select(s => new SDK.ServerInfo(s.Server_Id, s.Server_Name, (bool)s.Active_Indicator));
            }

            public override IEnumerable<SDK.SecureResourceInfo> GetSecureResources()
            {
                return DB.SecureResources_GetSecureResources().Select(GetResourceInfo);
            }

            public override SDK.SecureResourceInfo? GetSecureResource(IResourceResolutionContext context, string name, SecureResourceType type)
            {
                ArgumentNullException.ThrowIfNull(context, nameof(context));

                if (string.IsNullOrEmpty(name)) return null;

                // The enum is turned into the database type code for the query. The returned
                // record carries the requested type, not a value read from the row.
                var r = DB.SecureResources_GetSecureResourceByName(name, context.ApplicationId, SecureResourceTypeCode.FromEnum(type));
                return r == null ? null : new SDK.SecureResourceInfo(
                    r.SecureResource_Id,
                    r.SecureResource_Name,
                    r.Application_Id,
                    r.Credential_Name,
                    r.Configuration_Xml,
                    type
                );
            }

            public override IEnumerable<SDK.ApplicationInfo> GetApplications()
            {
                // Served from the application cache rather than a direct query.
                return ApplicationCache.GetApplications(false).Select(a => new SDK.ApplicationInfo(a.Application_Id, a.Application_Name));
            }

            public override async Task CreateArtifactAsync(int applicationId, string? releaseNumber, string buildNumber, int? deployableId, int? executionId, string artifactName, Stream artifactData, bool overwrite)
            {
                // An empty release number is converted to null before the build lookup, so empty
                // and null are treated the same.
                var build = await DB.Builds_GetBuildAsync(applicationId, releaseNumber.NullIf(string.Empty), buildNumber).ConfigureAwait(false);
                // The declared size is the bytes left after the stream's current position. For
                // example, length 1000 at position 200 reserves 800. The artifact stream is
                // disposed after the copy.
                using var stream = await Artifact.CreateArtifactAsync(
                    new SimpleBuildMasterContext(
                        applicationId: build.Application_Id,
                        executionId: executionId,
                        releaseId: build.Release_Id,
                        buildId: build.Build_Id
                    ), 
                    artifactName, 
                    artifactData.Length - artifactData.Position,
                    overwrite
                ).ConfigureAwait(false);

                // Copying starts from the current position, matching the size declared above.
                await artifactData.CopyToAsync(stream).ConfigureAwait(false);
            }

            public override IEnumerable<string> GetImageBasedServiceNames(IReadOnlyCollection<string> requiredCapabilities)
            {
                // Only the names of services that match the required capabilities are returned.
                return ImageBasedService.GetImageBasedServices(requiredCapabilities).Select(i => i.Name);
            }
        }
    }
}
