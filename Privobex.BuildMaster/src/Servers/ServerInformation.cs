/*
 * Carries a server's operating system and Docker version strings as properties marked Persistent.
 */
using Privobex.Serialization;

namespace Privobex.BuildMaster.Servers;

public sealed class ServerInformation
{
    [Persistent]
    public string OperatingSystem { get; set; }
    [Persistent]
    public string DockerVersion { get; set; }
    [Persistent]
    public string WslDockerVersion { get; set; }
}
