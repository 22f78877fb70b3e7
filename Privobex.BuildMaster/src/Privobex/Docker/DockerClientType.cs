/*
 * Three Docker client platforms, including WSL.
 */
namespace Privobex.Docker;

public enum DockerClientType
{
    Linux,
    Windows,
    Wsl
}
