namespace Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

/// <summary>A group of a directory provider.</summary>
public sealed class GroupInfo(string groupName) : IPrincipalInfo
{
    public string GroupName { get; } = groupName;
    string IPrincipalInfo.Name => this.GroupName;
    string IPrincipalInfo.DisplayName => this.GroupName;
}
