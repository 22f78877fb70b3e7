using Privobex.IO;

namespace Privobex.Agents;

/// <summary>
/// File system services of an agent. Paths belong to the agent's machine; blocking forms and
/// helpers such as ReadAllText are extensions in <see cref="FileOperationsExecuter"/>.
/// </summary>
public interface IFileOperationsExecuter
{
    char DirectorySeparator { get; }
    string NewLine { get; }

    string CombinePath(string path1, string path2);

    Task<SlimFileInfo> GetFileInfoAsync(string path);
    Task<SlimDirectoryInfo> GetDirectoryInfoAsync(string path);
    Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask);
    Task<bool> FileExistsAsync(string path);
    Task<bool> DirectoryExistsAsync(string path);
    Task CreateDirectoryAsync(string path);
    Task DeleteFilesAsync(string[] fileNames);
    Task DeleteDirectoriesAsync(string[] directoryNames);
    Task ClearDirectoryAsync(string path);
    Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess);
    Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite);
    Task FileCopyBatchAsync(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory);
    Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite);
    Task MoveDirectoryAsync(string sourceDirName, string destDirName);
    Task<FileAttributes> GetAttributesAsync(string path);
    Task SetAttributesAsync(string path, FileAttributes fileAttributes);
    Task SetLastWriteTimeAsync(string path, DateTime lastModified);
    Task<string> GetBaseWorkingDirectoryAsync();
    Task CreateZipFileAsync(string sourcePath, string targetFileName);
    Task ExtractZipFileAsync(string sourceFileName, string targetPath, FileCreationOptions options);
}
