// Replacement for the maker's SDK library: only the members this product calls.
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;

namespace Privobex.BuildMaster.Extensibility.Configurations.BuildMaster;

/// <summary>The records the product's stores hand to the SDK.</summary>
public interface IBuildMasterSdkConfig
{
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

    internal static class QualifiedNames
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
