// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensions.SecureResources;
using Privobex.Serialization;

namespace Privobex;

/// <summary>What extensions read of the product, through the configuration the product gave <see cref="PrivobexSdkConfig"/>.</summary>
public static class SDK
{
    public static string ProductName => PrivobexSdkConfig.Current.ProductName;
    public static Version ProductVersion => PrivobexSdkConfig.Current.ProductVersion;
    public static string BaseUrl => PrivobexSdkConfig.Current.BaseUrl;

    public static HttpClient CreateHttpClient() => PrivobexSdkConfig.Current.CreateHttpClient();
    public static HttpClient CreateHttpClient(HttpClientCreationOptions options) => PrivobexSdkConfig.Current.CreateHttpClient(options);
    public static string GetConfigValue(string configKey) => PrivobexSdkConfig.Current.GetConfigValue(configKey);

    public static CredentialsInfo GetCredentialById(int id) => PrivobexSdkConfig.Current.GetCredentialById(id);
    public static IEnumerable<CredentialsInfo> GetCredentials() => PrivobexSdkConfig.Current.GetCredentials();
    /// <summary>The credentials visible in the scope: global ones and those of its application and environment.</summary>
    public static IEnumerable<CredentialsInfo> GetCredentials(ICredentialResolutionContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));
        return GetCredentials().Where(c => (c.ApplicationId == null || c.ApplicationId == context.ApplicationId) && (c.EnvironmentId == null || c.EnvironmentId == context.EnvironmentId));
    }

    public static IEnumerable<SecureResourceInfo> GetSecureResources() => PrivobexSdkConfig.Current.GetSecureResources();
    /// <summary>The resources visible in the scope: global ones and those of its application.</summary>
    public static IEnumerable<SecureResourceInfo> GetSecureResources(IResourceResolutionContext context)
    {
        if (context == null)
            throw new ArgumentNullException(nameof(context));
        return GetSecureResources().Where(r => r.ApplicationId == null || r.ApplicationId == context.ApplicationId);
    }

    public static IEnumerable<ServerInfo> GetServers(bool includeInactive) => PrivobexSdkConfig.Current.GetServers(includeInactive);
    public static IEnumerable<ServerInfo> GetServersInEnvironment(int environmentId) => PrivobexSdkConfig.Current.GetServersInEnvironment(environmentId);
    /// <summary>No servers when no environment is given.</summary>
    public static IEnumerable<ServerInfo> GetServersInEnvironment(int? environmentId) => environmentId is int id ? GetServersInEnvironment(id) : [];
    public static IEnumerable<ServerInfo> GetServersInRole(int roleId) => PrivobexSdkConfig.Current.GetServersInRole(roleId);
    public static IEnumerable<EnvironmentInfo> GetEnvironments() => PrivobexSdkConfig.Current.GetEnvironments();
    public static IEnumerable<ServerRoleInfo> GetServerRoles() => PrivobexSdkConfig.Current.GetServerRoles();
    public static IEnumerable<ApplicationInfo> GetApplications() => PrivobexSdkConfig.Current.GetApplications();

    public static IEnumerable<RaftItemInfo> GetRaftItems(RaftItemType type, object context) => PrivobexSdkConfig.Current.GetRaftItems(type, context);
    public static RaftItemInfo GetRaftItem(RaftItemType type, string itemId, object context) => PrivobexSdkConfig.Current.GetRaftItem(type, itemId, context);

    /// <summary>The resources that are package sources (feeds), with their feed URL and package type.</summary>
    public static IEnumerable<PackageSourceInfo> GetPackageSources()
    {
        foreach (var info in GetSecureResources())
        {
            var source = PackageSourceInfo.TryCreate(info);
            if (source != null)
                yield return source;
        }
    }
    /// <summary>The resources that are container (Docker) repositories.</summary>
    public static IEnumerable<ContainerSourceInfo> GetContainerSources()
    {
        foreach (var info in GetSecureResources())
        {
            if (Deserialize(info) is DockerRepository repository)
                yield return new ContainerSourceInfo(info, repository);
        }
    }

    internal static SecureResource Deserialize(SecureResourceInfo info)
    {
        if (info == null || string.IsNullOrEmpty(info.ConfigurationXml))
            return null;
        try
        {
            return Persistence.DeserializeFromPersistedObjectXml(info.ConfigurationXml, true) as SecureResource;
        }
        catch (Exception ex) when (ex is PersistenceException or System.Xml.XmlException)
        {
            return null;
        }
    }

    public sealed class PackageSourceInfo
    {
        public PackageSourceInfo(SecureResourceInfo resourceInfo)
        {
            this.ResourceInfo = resourceInfo ?? throw new ArgumentNullException(nameof(resourceInfo));
            this.Resource = Deserialize(resourceInfo);
            if (this.Resource is UniversalPackageSource upack)
            {
                this.FeedUrl = upack.ApiEndpointUrl;
                this.PackageType = AttachedPackageType.Universal;
            }
            else if (this.Resource is IPackageFeedSource feed)
            {
                this.FeedUrl = feed.FeedUrl;
                this.PackageType = feed.PackageType;
            }
        }

        public SecureResourceInfo ResourceInfo { get; }
        public SecureResource Resource { get; }
        public string FeedUrl { get; }
        public AttachedPackageType PackageType { get; }

        internal static PackageSourceInfo TryCreate(SecureResourceInfo info)
        {
            var source = new PackageSourceInfo(info);
            return source.FeedUrl != null ? source : null;
        }
    }

    public sealed class ContainerSourceInfo
    {
        internal ContainerSourceInfo(SecureResourceInfo resourceInfo, DockerRepository repository)
        {
            this.ResourceInfo = resourceInfo;
            this.Repository = repository;
        }

        public SecureResourceInfo ResourceInfo { get; }
        public DockerRepository Repository { get; }
        /// <summary>The prefix of the source's image names: "registry/repository" (empty when not configured).</summary>
        public string RegistryPrefix => this.Repository?.GetRepository(null) ?? string.Empty;
    }

    public sealed class RaftItemInfo(string id, string name, RaftItemType type, string content)
    {
        public string Id { get; } = id;
        public string Name { get; } = name;
        public RaftItemType ItemType { get; } = type;
        public string Content { get; } = content;
    }

    public sealed class CredentialsInfo(int id, string legacyTypeName, string name, string configurationXml, int? environmentId, int? applicationId)
    {
        public int Id { get; } = id;
        public string LegacyTypeName { get; } = legacyTypeName;
        public string Name { get; } = name;
        public string ConfigurationXml { get; } = configurationXml;
        public int? EnvironmentId { get; } = environmentId;
        public int? ApplicationId { get; } = applicationId;
        /// <summary>The name as plans write it: "AppName::Name" for an application's credentials.</summary>
        public string QualifiedName => QualifiedNames.Get(this.ApplicationId, this.Name);
        /// <summary>The older resource credential type name the row carries (null for secure credentials).</summary>
        public string LegacyResourceCredentialTypeName => this.LegacyTypeName;
        /// <summary>The type of the credentials its configuration holds (null when it can't be read).</summary>
        public Type InstanceType => string.IsNullOrEmpty(this.ConfigurationXml) ? null : Persistence.DeserializeFromPersistedObjectXml(this.ConfigurationXml, true)?.GetType();
    }

    public sealed class SecureResourceInfo(int id, string name, int? applicationId, string credentialName, string configurationXml, SecureResourceType resourceType)
    {
        public int Id { get; } = id;
        public string Name { get; } = name;
        public int? ApplicationId { get; } = applicationId;
        public string CredentialName { get; } = credentialName;
        public string ConfigurationXml { get; } = configurationXml;
        public SecureResourceType ResourceType { get; } = resourceType;
        public string QualifiedName => QualifiedNames.Get(this.ApplicationId, this.Name);
        /// <summary>The type of the resource its configuration holds (null when it can't be read).</summary>
        public Type InstanceType => string.IsNullOrEmpty(this.ConfigurationXml) ? null : Persistence.DeserializeFromPersistedObjectXml(this.ConfigurationXml, true)?.GetType();
    }

    public sealed class EnvironmentInfo(int id, string name, int parentId)
    {
        public int Id { get; } = id;
        public string Name { get; } = name;
        public int ParentId { get; } = parentId;
    }

    public sealed class ServerRoleInfo(int id, string name)
    {
        public int Id { get; } = id;
        public string Name { get; } = name;
    }

    public sealed class ServerInfo(int id, string name, bool active)
    {
        public int Id { get; } = id;
        public string Name { get; } = name;
        public bool Active { get; } = active;
    }

    public sealed class ApplicationInfo(int id, string name)
    {
        public int Id { get; } = id;
        public string Name { get; } = name;
    }

    private static class QualifiedNames
    {
        public static string Get(int? applicationId, string name)
        {
            if (applicationId == null)
                return name;
            var app = PrivobexSdkConfig.Current.GetApplications().FirstOrDefault(a => a.Id == applicationId);
            return app == null ? name : app.Name + "::" + name;
        }
    }
}
