namespace Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

/// <summary>A user of a directory provider.</summary>
public sealed class UserInfo(string userName, string displayName) : IPrincipalInfo
{
    public string UserName { get; } = userName;
    public string DisplayName { get; } = displayName ?? userName;
    string IPrincipalInfo.Name => this.UserName;
}
