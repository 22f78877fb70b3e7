// Replacement for the maker's SDK library: only the members this product calls.
using System.IO;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.RaftRepositories;
using Privobex.Extensibility.SecureResources;
using Privobex.Extensibility.UserDirectories;

namespace Privobex;

/// <summary>
/// What the product hands the extension SDK: its stores of credentials, resources, rafts, servers and
/// settings. The product calls <see cref="Initialize"/> once at start with its implementation.
/// </summary>
public abstract class PrivobexSdkConfig
{
    private static PrivobexSdkConfig current;

    protected PrivobexSdkConfig()
    {
    }

    /// <summary>The product's configuration; throws before <see cref="Initialize"/>.</summary>
    public static PrivobexSdkConfig Current => current ?? throw new InvalidOperationException("The SDK has not been initialized by the product.");
    public static bool IsInitialized => current != null;

    /// <summary>The host's way to find the directory users sign in with (the user context's current directory).</summary>
    public static Func<UserDirectory> CurrentUserDirectoryResolver { get; set; }

    /// <summary>Also tells the user context how to find the current user and directory and make the task checker.</summary>
    public static void Initialize(PrivobexSdkConfig config)
    {
        current = config ?? throw new ArgumentNullException(nameof(config));
        Privobex.Security.UserContext.Initialize(config.GetCurrentUser, config.GetCurrentTaskChecker, () => CurrentUserDirectoryResolver?.Invoke());
    }

    public abstract string BaseUrl { get; }
    public abstract string ProductName { get; }
    public abstract Version ProductVersion { get; }
    public abstract Type SecuredTaskType { get; }
    public abstract string DefaultRaftName { get; }
    public abstract string CommonTempPath { get; }

    public abstract HttpClient CreateHttpClient();
    public abstract HttpClient CreateHttpClient(HttpClientCreationOptions options);
    public abstract ITaskChecker GetCurrentTaskChecker();
    public abstract IUserDirectoryUser GetCurrentUser();
    public abstract IEnumerable<SDK.RaftItemInfo> GetRaftItems(RaftItemType type, object context);
    public abstract SDK.RaftItemInfo GetRaftItem(RaftItemType type, string itemId, object context);
    public abstract string GetConfigValue(string configKey);
    public abstract SDK.CredentialsInfo GetCredentialById(int id);
    public abstract SDK.SecureResourceInfo GetSecureResourceById(int id);
    public abstract IEnumerable<SDK.CredentialsInfo> GetCredentials();
    public abstract SDK.CredentialsInfo GetCredentials(ICredentialResolutionContext context, string name);
    public abstract IEnumerable<SDK.EnvironmentInfo> GetEnvironments();
    public abstract IEnumerable<SDK.ServerRoleInfo> GetServerRoles();
    public abstract IEnumerable<SDK.ServerInfo> GetServers(bool includeInactive);
    public abstract IEnumerable<SDK.ServerInfo> GetServersInEnvironment(int environmentId);
    public abstract IEnumerable<SDK.ServerInfo> GetServersInRole(int roleId);
    public abstract IEnumerable<SDK.SecureResourceInfo> GetSecureResources();
    public abstract SDK.SecureResourceInfo GetSecureResource(IResourceResolutionContext context, string name, SecureResourceType type);
    public abstract IEnumerable<SDK.ApplicationInfo> GetApplications();
    public abstract Task CreateArtifactAsync(int applicationId, string releaseNumber, string buildNumber, int? deployableId, int? executionId, string artifactName, Stream artifactData, bool overwrite);
    public abstract IEnumerable<string> GetImageBasedServiceNames(IReadOnlyCollection<string> requiredCapabilities);
}
