using Privobex.Agents.Hosting;
using Privobex.IO;

namespace Privobex.Agents;

/// <summary>
/// The file system of a Privobex agent reached by a <see cref="PrivobexAgentClient"/>: each
/// operation is a method call run on the agent, and opened files are read and written through the
/// file commands.
/// </summary>
internal sealed class RemoteFileOperationsExecuter(PrivobexAgentClient client, char directorySeparator, string newLine) : IFileOperationsExecuter
{
    private static readonly HostedFileOperationsExecuter Target = new();

    public char DirectorySeparator => directorySeparator;
    public string NewLine => newLine;

    public string CombinePath(string path1, string path2) => PathEx.Combine(directorySeparator, path1, path2);

    public Task<SlimFileInfo> GetFileInfoAsync(string path) => this.CallAsync<SlimFileInfo>(nameof(GetFileInfoAsync), path);
    public Task<SlimDirectoryInfo> GetDirectoryInfoAsync(string path) => this.CallAsync<SlimDirectoryInfo>(nameof(GetDirectoryInfoAsync), path);
    public async Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask)
    {
        mask ??= MaskingContext.Default;
        var method = typeof(HostedFileOperationsExecuter).GetMethod(nameof(HostedFileOperationsExecuter.GetFileSystemInfosAsync), [typeof(string), typeof(string[]), typeof(string[])]);
        return (IList<SlimFileSystemInfo>)await client.InvokeMethodAsync(method, Target, [path, mask.Includes.ToArray(), mask.Excludes.ToArray()]).ConfigureAwait(false);
    }
    public Task<bool> FileExistsAsync(string path) => this.CallAsync<bool>(nameof(FileExistsAsync), path);
    public Task<bool> DirectoryExistsAsync(string path) => this.CallAsync<bool>(nameof(DirectoryExistsAsync), path);
    public Task CreateDirectoryAsync(string path) => this.CallAsync<object>(nameof(CreateDirectoryAsync), path);
    public Task DeleteFilesAsync(string[] fileNames) => this.CallAsync<object>(nameof(DeleteFilesAsync), [fileNames]);
    public Task DeleteDirectoriesAsync(string[] directoryNames) => this.CallAsync<object>(nameof(DeleteDirectoriesAsync), [directoryNames]);
    public Task ClearDirectoryAsync(string path) => this.CallAsync<object>(nameof(ClearDirectoryAsync), path);
    public async Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess) => await RemoteFileStream.OpenAsync(client, path, fileMode, fileAccess).ConfigureAwait(false);
    public Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite) => this.CallAsync<object>(nameof(CopyFileAsync), sourcePath, targetPath, overwrite);
    public Task FileCopyBatchAsync(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
    {
        return this.CallAsync<object>(nameof(FileCopyBatchAsync), sourceDirName, sourceFileNames, destDirName, destFileNames, overwrite, createDirectory);
    }
    public Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite) => this.CallAsync<object>(nameof(MoveFileAsync), sourceFileName, targetFileName, overwrite);
    public Task MoveDirectoryAsync(string sourceDirName, string destDirName) => this.CallAsync<object>(nameof(MoveDirectoryAsync), sourceDirName, destDirName);
    public Task<FileAttributes> GetAttributesAsync(string path) => this.CallAsync<FileAttributes>(nameof(GetAttributesAsync), path);
    public Task SetAttributesAsync(string path, FileAttributes fileAttributes) => this.CallAsync<object>(nameof(SetAttributesAsync), path, fileAttributes);
    public Task SetLastWriteTimeAsync(string path, DateTime lastModified) => this.CallAsync<object>(nameof(SetLastWriteTimeAsync), path, lastModified);
    public Task<string> GetBaseWorkingDirectoryAsync() => this.CallAsync<string>(nameof(GetBaseWorkingDirectoryAsync));
    public Task CreateZipFileAsync(string sourcePath, string targetFileName) => this.CallAsync<object>(nameof(CreateZipFileAsync), sourcePath, targetFileName);
    public Task ExtractZipFileAsync(string sourceFileName, string targetPath, FileCreationOptions options) => this.CallAsync<object>(nameof(ExtractZipFileAsync), sourceFileName, targetPath, options);

    /// <summary>Reads the agent's directory separator and line ending, which every call after needs.</summary>
    internal static async Task<RemoteFileOperationsExecuter> CreateAsync(PrivobexAgentClient client, CancellationToken cancellationToken)
    {
        var separator = (char)await client.InvokeMethodAsync(typeof(IFileOperationsExecuter).GetProperty(nameof(DirectorySeparator)).GetGetMethod(), Target, [], cancellationToken).ConfigureAwait(false);
        var newLine = (string)await client.InvokeMethodAsync(typeof(IFileOperationsExecuter).GetProperty(nameof(NewLine)).GetGetMethod(), Target, [], cancellationToken).ConfigureAwait(false);
        return new RemoteFileOperationsExecuter(client, separator, newLine);
    }

    private async Task<T> CallAsync<T>(string methodName, params object[] arguments)
    {
        return (T)await client.InvokeMethodAsync(typeof(IFileOperationsExecuter).GetMethod(methodName), Target, arguments).ConfigureAwait(false);
    }
}
