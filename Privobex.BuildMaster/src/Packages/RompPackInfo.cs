using Privobex.UPack.Net;

namespace Privobex.BuildMaster.Packages;

/// <summary>
/// A package version as read from its feed, with the variables, credentials and install script
/// its packageVariables.json, packageCredentials.json and install.otter files define (the script
/// null, the dictionaries empty when a file is absent).
/// </summary>
public sealed record RompPackInfo(
    RemoteUniversalPackageVersion Package,
    IReadOnlyDictionary<string, PackageVariable> Variables,
    IReadOnlyDictionary<string, PackageCredentials> Credentials,
    string InstallScript);
