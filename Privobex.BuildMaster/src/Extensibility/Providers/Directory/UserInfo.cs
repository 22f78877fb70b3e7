namespace Privobex.BuildMaster.Extensibility.Providers.Directory;

/// <summary>A user of a directory provider; the display name and email address may be empty.</summary>
public sealed class UserInfo(string userName, string displayName, string emailAddress)
{
    public string UserName { get; } = userName;
    public string DisplayName { get; } = displayName;
    public string EmailAddress { get; } = emailAddress;
}
