namespace Privobex.BuildMaster.Extensibility.Providers.UserDirectory;

/// <summary>A user or group of a directory provider.</summary>
public interface IPrincipalInfo
{
    /// <summary>The account name privileges are granted to.</summary>
    string Name { get; }
    string DisplayName { get; }
}
