/*
 * Where an application is sent, with NotSet at zero as the default.
 */
namespace Privobex.BuildMaster.Applications;

public enum ApplicationTarget
{
    NotSet = 0,
    ProGetPackage = 1,
    WindowsServer = 2,
    LinuxServer = 3,
    FileShare = 4,
    AzureAppService = 5,
    DockerHost = 6
}
