namespace Privobex.Agents;

/// <summary>
/// File services of an agent on a POSIX system; modes are raw POSIX permission bits (e.g. 0x1ED
/// for rwxr-xr-x).
/// </summary>
public interface ILinuxFileOperationsExecuter : IFileOperationsExecuter
{
    Task CreateDirectoryAsync(string path, int posixFileMode);
    Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess, int posixFileMode);
    Task SetFileModeAsync(string path, int posixFileMode);
}
