using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Agents
{
    /// <summary>
    /// Implements IFileOperationsExecuter that directly manipulated on the local file system
    /// rather than sending requests to an agent.
    /// </summary>
    [Undisclosed]
    public abstract class LocalFileOperationsExecuter : IFileOperationsExecuter
    {
        /// <summary>
        /// Returns the local application's worker directory.
        /// </summary>
        public abstract string GetBaseWorkingDirectory();

        /// <summary>
        /// Cached completed task returned by the synchronous wrappers below so each call allocates
        /// nothing.
        /// </summary>
        protected static Task CompletedTask => Task.CompletedTask;
        public char DirectorySeparator => Path.DirectorySeparatorChar;
        public string NewLine => Environment.NewLine;

        public string CombinePath(string path1, string path2) => PathEx.Combine(path1, path2);
        public void CopyFile(string sourcePath, string targetPath, bool overwrite) => FileEx.Copy(sourcePath, targetPath, overwrite);
        public SlimDirectoryInfo GetDirectoryInfo(string path) => DirectoryEx.GetInfo(path);
        public IList<SlimFileSystemInfo> GetFileSystemInfos(string path, MaskingContext mask) => DirectoryEx.GetFileSystemInfos(path, mask);
        public SlimFileInfo GetFileInfo(string path) => FileEx.GetInfo(path);
        public void CreateDirectory(string path) => DirectoryEx.Create(path);

        /// <summary>
        /// Deletes in array order; the first failure stops the loop and leaves later names
        /// untouched.
        /// </summary>
        public void DeleteFiles(string[] fileNames)
        {
            foreach (var fileName in fileNames)
                FileEx.Delete(fileName);
        }
        public void ClearDirectory(string path) => DirectoryEx.Clear(path);

        public void DeleteDirectories(string[] directoryNames)
        {
            foreach (var dir in directoryNames)
                DirectoryEx.Delete(dir);
        }

        /// <summary>
        /// Copies sourceFileNames[i] to destFileNames[i], so both arrays must line up index by
        /// index and have equal length.
        /// </summary>
        public static void FileCopyBatch(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
        {
            // An empty directory name is rejected the same way as null.
            if (string.IsNullOrEmpty(sourceDirName)) throw new ArgumentNullException(nameof(sourceDirName));
            if (sourceFileNames == null) throw new ArgumentNullException(nameof(sourceFileNames));
            if (string.IsNullOrEmpty(destDirName)) throw new ArgumentNullException(nameof(destDirName));
            if (destFileNames == null) throw new ArgumentNullException(nameof(destFileNames));
            if (sourceFileNames.Length != destFileNames.Length) throw new ArgumentException("Source and destination file name arrays must be the same length.");

            // The root target directory is created once up front; per-file subdirectories are
            // handled inside the loop.
            if (createDirectory)
            {
                DirectoryEx.Create(destDirName);
            }

            for (int i = 0; i < sourceFileNames.Length; i++)
            {
                string sourcePath = PathEx.Combine(sourceDirName, sourceFileNames[i]);
                string destPath = PathEx.Combine(destDirName, destFileNames[i]);
                // clear readonly attribute on target destinationFile
                if (FileEx.Exists(destPath) && overwrite)
                {
                    var targetFileInfo = FileEx.GetInfo(destPath);
                    if ((targetFileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        FileEx.SetAttributes(destPath, targetFileInfo.Attributes & ~FileAttributes.ReadOnly);
                }
                // Destination names may contain subfolders, e.g. "bin/app.dll", so each file's own
                // parent directory is created too.
                if (createDirectory)
                {
                    var directory = PathEx.GetDirectoryName(destPath);
                    if (!string.IsNullOrEmpty(directory))
                        DirectoryEx.Create(directory);
                }
                FileEx.Copy(sourcePath, destPath, overwrite: overwrite);
            }
        }

        public void MoveDirectory(string sourceDirName, string destDirName) => DirectoryEx.Move(sourceDirName, destDirName);
        public void MoveFile(string sourceFileName, string targetFileName, bool overwrite) => FileEx.Move(sourceFileName, targetFileName, overwrite);
        public bool FileExists(string path) => FileEx.Exists(path);
        public bool DirectoryExists(string path) => DirectoryEx.Exists(path);
        public Stream OpenFile(string fileName, FileMode mode, FileAccess access) => FileEx.Open(fileName, mode, access, FileShare.Read);
        public void SetAttributes(string path, FileAttributes fileAttributes) => FileEx.SetAttributes(path, fileAttributes);
        public FileAttributes GetAttributes(string path) => FileEx.GetAttributes(path);
        public void SetLastWriteTime(string path, DateTime lastModified) => FileEx.SetLastWriteTime(path, lastModified);

        /// <summary>
        /// Extraction is delegated entirely to AH.ExtractZip with the caller's creation options.
        /// </summary>
        public static void ExtractZipFile(string sourceFileName, string targetPath, FileCreationOptions options)
        {
            AH.ExtractZip(sourceFileName, targetPath, options);
        }
        public static void CreateZipFile(string sourcePath, string targetFileName)
        {
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentNullException(nameof(sourcePath));
            if (string.IsNullOrEmpty(targetFileName))
                throw new ArgumentNullException(nameof(targetFileName));

            // rootLength marks where relative entry names start; without a trailing separator one
            // more char is skipped, e.g. "C:\src" (6) gives 7 so "C:\src\a.txt" becomes "a.txt".
            int rootLength = sourcePath.Length;
            if (!sourcePath.EndsWith('/') && !sourcePath.EndsWith('\\'))
                rootLength++;

            // FileMode.Create truncates any existing archive at targetFileName.
            using (var sourceStream = FileEx.Open(targetFileName, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var zip = new ZipArchive(sourceStream, ZipArchiveMode.Create))
            {
                AddDirectory(sourcePath, zip, rootLength);
            }
        }

        /// <summary>
        /// Recursively adds the contents of fullPath, naming each entry relative to the root by
        /// cutting off rootLength chars.
        /// </summary>
        private static void AddDirectory(string fullPath, ZipArchive zip, int rootLength)
        {
            var queue = new Queue<SlimFileSystemInfo>(DirectoryEx.GetFileSystemInfos(fullPath, MaskingContext.Default));
            // An empty directory still gets an entry ending in "/" so it survives extraction; the
            // root itself is skipped because its relative name would be empty.
            if (queue.Count == 0)
            {
                if (fullPath.Length > rootLength)
                {
                    // Zip entry names use forward slashes regardless of platform.
                    var relativePathWithTerminatingSlash = fullPath.Substring(rootLength).Replace('\\', '/') + "/";
                    zip.CreateEntry(relativePathWithTerminatingSlash);
                }
                return;
            }

            while (queue.Count > 0)
            {
                var entry = queue.Dequeue();
                if (entry is SlimFileInfo file)
                {
                    // FileShare.Delete lets other processes delete or rename the file while it is
                    // being read.
                    using var fileStream = FileEx.Open(entry.FullName, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
                    var relativePath = entry.FullName.Substring(rootLength).Replace('\\', '/');
                    var zipEntry = zip.CreateEntry(relativePath);
                    // The source time is UTC, so the offset is zero.
                    zipEntry.LastWriteTime = new DateTimeOffset(file.LastWriteTimeUtc, TimeSpan.Zero);
                    using var zipStream = zipEntry.Open();
                    fileStream.CopyTo(zipStream);
                }
                else
                {
                    // Subdirectories recurse depth-first with the same rootLength so names stay
                    // relative to the original root.
                    AddDirectory(entry.FullName, zip, rootLength);
                }
            }
        }


        /// <summary>
        /// These async members run synchronously on the calling thread and return already-finished
        /// tasks; exceptions throw directly rather than through the task.
        /// </summary>
        public Task<SlimDirectoryInfo> GetDirectoryInfoAsync(string path) => Task.FromResult(this.GetDirectoryInfo(path));
        public Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask) => Task.FromResult(this.GetFileSystemInfos(path, mask));
        public Task<SlimFileInfo> GetFileInfoAsync(string path) => Task.FromResult(this.GetFileInfo(path));
        public Task<bool> FileExistsAsync(string path) => Task.FromResult(this.FileExists(path));
        public Task<bool> DirectoryExistsAsync(string path) => Task.FromResult(this.DirectoryExists(path));
        public Task CreateDirectoryAsync(string path) { this.CreateDirectory(path); return CompletedTask; }
        public Task DeleteFilesAsync(string[] fileNames) { this.DeleteFiles(fileNames); return CompletedTask; }
        public Task ClearDirectoryAsync(string path) { this.ClearDirectory(path); return CompletedTask; }
        public Task DeleteDirectoriesAsync(string[] directoryNames) { this.DeleteDirectories(directoryNames); return CompletedTask; }
        public Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess) => Task.FromResult(this.OpenFile(path, fileMode, fileAccess));
        public Task SetAttributesAsync(string path, FileAttributes fileAttributes) { SetAttributes(path, fileAttributes); return CompletedTask; }
        public Task SetLastWriteTimeAsync(string path, DateTime lastModified) { SetLastWriteTime(path, lastModified); return CompletedTask; }
        public Task<FileAttributes> GetAttributesAsync(string path) => Task.FromResult(GetAttributes(path));
        public Task FileCopyBatchAsync(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory) { FileCopyBatch(sourceDirName, sourceFileNames, destDirName, destFileNames, overwrite, createDirectory); return CompletedTask; }
        public Task MoveDirectoryAsync(string sourceDirName, string destDirName) { this.MoveDirectory(sourceDirName, destDirName); return CompletedTask; }
        public Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite) { this.MoveFile(sourceFileName, targetFileName, overwrite); return CompletedTask; }
        public Task<string> GetBaseWorkingDirectoryAsync() => Task.FromResult(this.GetBaseWorkingDirectory());
        public Task CreateZipFileAsync(string sourcePath, string targetFileName) { CreateZipFile(sourcePath, targetFileName); return CompletedTask; }
        public Task ExtractZipFileAsync(string sourceFileName, string targetPath, FileCreationOptions options) { ExtractZipFile(sourceFileName, targetPath, options); return CompletedTask; }
        public Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite) { CopyFile(sourcePath, targetPath, overwrite); return CompletedTask; }
    }
}
