/*
 * A dry-run file-operations executer that wraps a real one. Queries such as existence checks,
 * attributes, info, directory listings and opening a file for reading go to the wrapped executer.
 * Every change, whether copy, move, delete, create, zip, attribute update or timestamp update,
 * only raises an informational message through MessageLogged and touches nothing. The async
 * variants of the changing methods call their sync version and return an already completed task,
 * so both paths report identically. FileCopyBatch runs the same per-file checks and steps a batch
 * copy needs, which makes its messages a preview of the changes that would happen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Privobex.Diagnostics;
using Privobex.IO;

#nullable enable

namespace Privobex.Agents;

public sealed class SimulatedFileOperationsExecuter : IFileOperationsExecuter, ILogger
{
    /// <summary>
    /// The real executer. Only queries and read-only opens ever reach it.
    /// </summary>
    private readonly IFileOperationsExecuter wrapped;

    public SimulatedFileOperationsExecuter(IFileOperationsExecuter fileOps)
    {
        this.wrapped = fileOps ?? throw new ArgumentNullException(nameof(fileOps));
    }

    /// <summary>
    /// Separators, newlines and path joining follow the wrapped executer, so logged paths match the
    /// real target's format.
    /// </summary>
    public char DirectorySeparator => this.wrapped.DirectorySeparator;
    public string NewLine => this.wrapped.NewLine;

    public event EventHandler<LogMessageEventArgs>? MessageLogged;

    public string CombinePath(string path1, string path2) => this.wrapped.CombinePath(path1, path2);

    /// <summary>
    /// Sync queries go through the FileOperationsExecuter helpers over the wrapped instance, while
    /// async ones forward directly.
    /// </summary>
    public bool DirectoryExists(string path) => FileOperationsExecuter.DirectoryExists(this.wrapped, path);
    public Task<bool> DirectoryExistsAsync(string path) => this.wrapped.DirectoryExistsAsync(path);

    public bool FileExists(string path) => FileOperationsExecuter.FileExists(this.wrapped, path);
    public Task<bool> FileExistsAsync(string path) => this.wrapped.FileExistsAsync(path);

    public FileAttributes GetAttributes(string path) => FileOperationsExecuter.GetAttributes(this.wrapped, path);
    public Task<FileAttributes> GetAttributesAsync(string path) => this.wrapped.GetAttributesAsync(path);

    public string GetBaseWorkingDirectory() => FileOperationsExecuter.GetBaseWorkingDirectory(this.wrapped);
    public Task<string> GetBaseWorkingDirectoryAsync() => this.wrapped.GetBaseWorkingDirectoryAsync();

    public SlimDirectoryInfo GetDirectoryInfo(string path) => FileOperationsExecuter.GetDirectoryInfo(this.wrapped, path);
    public Task<SlimDirectoryInfo?> GetDirectoryInfoAsync(string path) => this.wrapped.GetDirectoryInfoAsync(path);

    public SlimFileInfo GetFileInfo(string path) => FileOperationsExecuter.GetFileInfo(this.wrapped, path);
    public Task<SlimFileInfo?> GetFileInfoAsync(string path) => this.wrapped.GetFileInfoAsync(path);
    public IList<SlimFileSystemInfo> GetFileSystemInfos(string path, MaskingContext mask) => FileOperationsExecuter.GetFileSystemInfos(this.wrapped, path, mask);
    public Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask) => this.wrapped.GetFileSystemInfosAsync(path, mask);

    public Stream OpenFile(string path, FileMode fileMode, FileAccess fileAccess)
    {
        // Only Open with Read reaches the real file. Any other combination, for example Create or
        // ReadWrite, is logged and returns Stream.Null, which discards writes and reads as empty.
        if (fileAccess == FileAccess.Read && fileMode == FileMode.Open)
        {
            return FileOperationsExecuter.OpenFile(this.wrapped, path, fileMode, fileAccess);
        }

        this.LogInformation($"Opening file {path} with {fileMode} mode and {fileAccess} access");
        return Stream.Null;
    }
    public Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess)
    {
        if (fileAccess == FileAccess.Read && fileMode == FileMode.Open)
        {
            return this.wrapped.OpenFileAsync(path, fileMode, fileAccess);
        }

        this.LogInformation($"Opening file {path} with {fileMode} mode and {fileAccess} access");
        return Task.FromResult(Stream.Null);
    }

    /// <summary>
    /// Logs only, and nothing is removed.
    /// </summary>
    public void ClearDirectory(string path)
    {
        this.LogInformation("Clearing directory: " + path);
    }
    public Task ClearDirectoryAsync(string path)
    {
        this.ClearDirectory(path);
        return Task.CompletedTask;
    }

    public void CopyFile(string sourcePath, string targetPath, bool overwrite)
    {
        this.LogInformation($"Copying {sourcePath} to {targetPath}, overwrite = {overwrite}");
    }
    public Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite)
    {
        this.CopyFile(sourcePath, targetPath, overwrite);
        return Task.CompletedTask;
    }

    public void CreateDirectory(string path)
    {
        this.LogInformation("Creating directory: " + path);
    }
    public Task CreateDirectoryAsync(string path)
    {
        this.CreateDirectory(path);
        return Task.CompletedTask;
    }

    public void CreateZipFile(string sourcePath, string targetFileName)
    {
        this.LogInformation("Creating zip file " + targetFileName + " from " + sourcePath);
    }
    public Task CreateZipFileAsync(string sourcePath, string targetFileName)
    {
        this.CreateZipFile(sourcePath, targetFileName);
        return Task.CompletedTask;
    }

    public void DeleteDirectories(string[] directoryNames)
    {
        // Logs one message per name, in array order.
        foreach (var directoryName in directoryNames)
            this.LogInformation("Deleting directory: " + directoryName);
    }
    public Task DeleteDirectoriesAsync(string[] directoryNames)
    {
        this.DeleteDirectories(directoryNames);
        return Task.CompletedTask;
    }

    public void DeleteFiles(string[] fileNames)
    {
        foreach (var file in fileNames)
            this.LogInformation("Deleting file: " + file);
    }
    public Task DeleteFilesAsync(string[] fileNames)
    {
        this.DeleteFiles(fileNames);
        return Task.CompletedTask;
    }

    public void ExtractZipFile(string sourceFileName, string targetPath, FileCreationOptions options)
    {
        this.LogInformation($"Extracting {sourceFileName} to {targetPath}, options = {options}");
    }
    public Task ExtractZipFileAsync(string sourceFileName, string targetPath, FileCreationOptions options)
    {
        this.ExtractZipFile(sourceFileName, targetPath, options);
        return Task.CompletedTask;
    }

    public void FileCopyBatch(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
    {
        // Inputs are checked before anything is logged, so bad arguments throw instead of
        // producing messages.
        ArgumentException.ThrowIfNullOrEmpty(sourceDirName);
        ArgumentNullException.ThrowIfNull(sourceFileNames);
        ArgumentException.ThrowIfNullOrEmpty(destDirName);
        ArgumentNullException.ThrowIfNull(destFileNames);

        // Source and destination names are paired by index, so the two arrays must match in
        // length.
        if (sourceFileNames.Length != destFileNames.Length)
            throw new ArgumentException("Source and destination file name arrays must be the same length.");

        for (var i = 0; i < sourceFileNames.Length; ++i)
        {
            var absSourceFilePath = CombinePath(sourceDirName, sourceFileNames[i]);
            var absDestFilePath = CombinePath(destDirName, destFileNames[i]);
            // Existence and attributes are real queries, so a read-only clearing is logged only
            // when the destination really exists and is read-only. For example, such a file with
            // overwrite true logs a SetAttributes message without ReadOnly.
            if (FileExists(absDestFilePath) && overwrite)
            {
                var destFileInfo = GetFileInfo(absDestFilePath);
                if ((destFileInfo.Attributes & FileAttributes.ReadOnly) != 0)
                    SetAttributes(absDestFilePath, destFileInfo.Attributes & ~FileAttributes.ReadOnly);
            }
            
            if (createDirectory)
            {
                // A directory creation is logged for every file, so one directory can appear once
                // per file copied into it.
                var destDirectory = PathEx.GetDirectoryName(absDestFilePath);
                if (!string.IsNullOrEmpty(destDirectory))
                    CreateDirectory(destDirectory);
            }

            // Each source file is matched with the destination of the same index.
            CopyFile(absSourceFilePath, absDestFilePath, overwrite);
        }
    }
    public Task FileCopyBatchAsync(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
    {
        this.FileCopyBatch(sourceDirName, sourceFileNames, destDirName, destFileNames, overwrite, createDirectory);
        // A completed Task<object?> also serves as the plain Task this method returns.
        return Task.FromResult<object?>(null);
    }

    public void MoveDirectory(string sourceDirName, string destDirName)
    {
        this.LogInformation("Moving directory from " + sourceDirName + " to " + destDirName);
    }
    public Task MoveDirectoryAsync(string sourceDirName, string destDirName)
    {
        this.MoveDirectory(sourceDirName, destDirName);
        return Task.FromResult<object?>(null);
    }

    public void MoveFile(string sourceFileName, string targetFileName, bool overwrite)
    {
        this.LogInformation($"Moving file from {sourceFileName} to {targetFileName}, overwrite = {overwrite}");
    }
    public Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite)
    {
        this.MoveFile(sourceFileName, targetFileName, overwrite);
        return Task.FromResult<object?>(null);
    }

    public void SetAttributes(string path, FileAttributes fileAttributes)
    {
        this.LogInformation($"Setting {path} file attributes to {fileAttributes}");
    }
    public Task SetAttributesAsync(string path, FileAttributes fileAttributes)
    {
        this.SetAttributes(path, fileAttributes);
        return Task.FromResult<object?>(null);
    }

    public void SetLastWriteTime(string path, DateTime lastModified)
    {
        this.LogInformation($"Setting {path} last write time to {lastModified} (UTC)");
    }
    public Task SetLastWriteTimeAsync(string path, DateTime lastModified)
    {
        this.SetLastWriteTime(path, lastModified);
        return Task.FromResult<object?>(null);
    }

    /// <summary>
    /// Raises MessageLogged with the level and text. When no handler is attached, the message is
    /// dropped.
    /// </summary>
    public void Log(MessageLevel logLevel, string message) => this.MessageLogged?.Invoke(this, new LogMessageEventArgs(logLevel, message));
}
