namespace Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

/// <summary>A user of a directory provider.</summary>
public sealed class UserInfo(string userName, string displayName, IEnumerable<string> groups = null) : IPrincipalInfo
{
    public string UserName { get; } = userName;
    public string DisplayName { get; } = displayName ?? userName;
    /// <summary>The names of the groups the directory lists the user in.</summary>
    public IReadOnlyList<string> Groups { get; } = groups?.ToList() ?? [];
    string IPrincipalInfo.Name => this.UserName;
}
