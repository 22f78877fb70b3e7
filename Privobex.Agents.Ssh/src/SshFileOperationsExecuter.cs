/*
 * Carries out file-system work on a remote Linux host over one Libssh2Session. Lookups, single
 * deletes, renames, mode and time changes and streams go through session.Sftp. Copies, recursive
 * deletes, clearing and zip work run as shell commands through session.ExecuteCommandAsync, with
 * each path wrapped by QuoteArgument. A shell command that exits non-zero becomes an IOException,
 * while SFTP failures surface as whatever the channel throws. Batch copies with matching names use
 * one cp --parents command per chunk built by ExecuteCommandArgs; other batches copy file by file.
 */
using Privobex.Agents.Ssh.Libssh2;
using Privobex.IO;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Provides file input/ouput operations for an SSH session.
    /// </summary>
    internal sealed class SshFileOperationsExecuter : ILinuxFileOperationsExecuter
    {
        /// <summary>
        /// The session passed in by SshAgentClient.GetFileOps; every operation here runs on it.
        /// </summary>
        private readonly Libssh2Session session;
        /// <summary>
        /// Returned unchanged by GetBaseWorkingDirectoryAsync.
        /// </summary>
        private readonly string tempPath;

        public SshFileOperationsExecuter(Libssh2Session session, string tempPath)
        {
            this.session = session;
            this.tempPath = tempPath;
        }

        /// <summary>
        /// Fixed to Unix conventions whatever the local OS is.
        /// </summary>
        public char DirectorySeparator => '/';
        public string NewLine => "\n";

        public string CombinePath(string path1, string path2) => Privobex.IO.PathEx.Combine('/', path1, path2);

        public async Task<SlimFileInfo> GetFileInfoAsync(string path)
        {
            var sftpInfo = await this.session.Sftp.GetFileInfoAsync(path).ConfigureAwait(false);
            // Directories count as missing so that FileExistsAsync returns false for them. Any
            // other entry type is reported as a file with Normal attributes.
            if (sftpInfo.IsDirectory)
                throw new FileNotFoundException();

            return new SlimFileInfo(
                fullName: sftpInfo.FullName,
                lastModified: sftpInfo.ModifiedTime,
                size: sftpInfo.Size,
                fileAttributes: FileAttributes.Normal
            );
        }
        public async Task<SlimDirectoryInfo> GetDirectoryInfoAsync(string path)
        {
            var sftpInfo = await this.session.Sftp.GetFileInfoAsync(path).ConfigureAwait(false);
            // The reverse of GetFileInfoAsync: a non-directory throws so that DirectoryExistsAsync
            // can turn it into false.
            if (!sftpInfo.IsDirectory)
                throw new FileNotFoundException();

            return new SlimDirectoryInfo(
                fullName: sftpInfo.FullName,
                lastModified: sftpInfo.ModifiedTime,
                fileAttributes: FileAttributes.Directory
            );
        }
        public async Task<bool> FileExistsAsync(string path)
        {
            // Only FileNotFoundException becomes false. Any other exception from the lookup
            // reaches the caller.
            try
            {
                await this.GetFileInfoAsync(path).ConfigureAwait(false);
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }
        public async Task<bool> DirectoryExistsAsync(string path)
        {
            try
            {
                await this.GetDirectoryInfoAsync(path).ConfigureAwait(false);
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }

        public async Task DeleteFilesAsync(string[] fileNames)
        {
            ArgumentNullException.ThrowIfNull(fileNames);

            // Deletes in order; a failure stops the loop and later names stay untouched.
            foreach (var fileName in fileNames)
            {
                await this.session.Sftp.DeleteFileAsync(fileName).ConfigureAwait(false);
            }
        }
        public async Task DeleteDirectoriesAsync(string[] directoryNames)
        {
            ArgumentNullException.ThrowIfNull(directoryNames);

            foreach (var dirName in directoryNames)
            {
                try
                {
                    // Tries the SFTP removal first. The failure codes caught below fall back to rm
                    // -rf, which also removes the contents.
                    await this.session.Sftp.DeleteDirectoryAsync(dirName).ConfigureAwait(false);
                }
                catch (SftpException x) when (x.SftpErrorCode == 4 || x.SftpErrorCode == 18)
                {
                    // LIBSSH2_FX_FAILURE || LIBSSH2_FX_DIR_NOT_EMPTY
                    await this.ExecuteCommand("rm -rf " + QuoteArgument(dirName)).ConfigureAwait(false);
                }
            }
        }

        public Task MoveFileAsync(string sourceFileName, string targetFileName, bool overwrite)
        {
            if (string.IsNullOrEmpty(sourceFileName))
                throw new ArgumentNullException(nameof(sourceFileName));
            if (string.IsNullOrEmpty(targetFileName))
                throw new ArgumentNullException(nameof(targetFileName));

            return this.session.Sftp.RenameAsync(sourceFileName, targetFileName, overwrite);
        }
        public Task MoveDirectoryAsync(string sourceDirName, string destDirName)
        {
            if (string.IsNullOrEmpty(sourceDirName))
                throw new ArgumentNullException(nameof(sourceDirName));
            if (string.IsNullOrEmpty(destDirName))
                throw new ArgumentNullException(nameof(destDirName));

            // Passes overwrite as false.
            return this.session.Sftp.RenameAsync(sourceDirName, destDirName, false);
        }

        public async Task<FileAttributes> GetAttributesAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            var info = await this.session.Sftp.GetFileInfoAsync(path).ConfigureAwait(false);
            // Only Directory or Normal is ever returned.
            return info.IsDirectory ? FileAttributes.Directory : FileAttributes.Normal;
        }
        public Task SetAttributesAsync(string path, FileAttributes fileAttributes)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            return Task.CompletedTask;
        }

        public Task SetFileModeAsync(string path, int posixFileMode)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            // posixFileMode is the raw bit mask, not decimal digits: pass 493 (0x1ED) for
            // rwxr-xr-x, not 755.
            return this.session.Sftp.SetFileInfoAsync(path, null, new PosixFileMode(posixFileMode));
        }

        public Task SetLastWriteTimeAsync(string path, DateTime lastModified)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            return this.session.Sftp.SetFileInfoAsync(path, lastModified, null);
        }

        public Task CreateDirectoryAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            // Uses the channel default, FromDecimal(755).
            return this.session.Sftp.CreateDirectoryAsync(path);
        }

        public Task CreateDirectoryAsync(string path, int posixFileMode)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            // Takes the raw bit mask, as SetFileModeAsync does.
            return this.session.Sftp.CreateDirectoryAsync(path, new PosixFileMode(posixFileMode));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            // A file that is created gets the channel default, FromDecimal(755).
            return this.session.Sftp.OpenAsync(path, fileAccess, fileMode);
        }
        public Task<Stream> OpenFileAsync(string path, FileMode fileMode, FileAccess fileAccess, int posixFileMode)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));

            return this.session.Sftp.OpenAsync(path, fileAccess, fileMode, new PosixFileMode(posixFileMode));
        }

        public async Task<IList<SlimFileSystemInfo>> GetFileSystemInfosAsync(string path, MaskingContext mask)
        {
            ArgumentException.ThrowIfNullOrEmpty(path);
            ArgumentNullException.ThrowIfNull(mask);

            List<SlimFileSystemInfo> list = [];
            // Collects every entry first, recursing when the mask asks for it, and filters
            // afterwards.
            await this.ListDirectoryInternalAsync(path, list, mask.Recurse).ConfigureAwait(false);

            if (mask.MatchAll)
                return list;

            List<SlimFileSystemInfo> filteredList = [];
            foreach (var item in list)
            {
                // The mask sees paths relative to the listed root. With path "/tmp/x",
                // "/tmp/x/a/b.txt" becomes "a/b.txt". This needs each FullName to begin with path
                // exactly as passed.
                var relativePath = item.FullName[path.Length..].TrimStart('/');
                if (mask.IsMatch(relativePath))
                    filteredList.Add(item);
            }

            return filteredList;
        }

        public Task CopyFileAsync(string sourcePath, string targetPath, bool overwrite)
        {
            if (string.IsNullOrEmpty(sourcePath))
                throw new ArgumentNullException(nameof(sourcePath));
            if (string.IsNullOrEmpty(targetPath))
                throw new ArgumentNullException(nameof(targetPath));

            // -T makes cp treat targetPath as the file to write, never as a directory to copy
            // into. -n keeps an existing target.
            var command = "cp -T ";
            if (!overwrite)
                command += "-n ";

            command += $"{QuoteArgument(sourcePath)} {QuoteArgument(targetPath)}";

            return this.ExecuteCommand(command);
        }

        public Task ClearDirectoryAsync(string path)
        {
            ArgumentException.ThrowIfNullOrEmpty(path);

            if (!path.EndsWith('/'))
                path += "/";

            // The * stays outside the quotes so the remote shell expands it, and the directory
            // itself is kept. By shell default, * does not match names that start with a dot.
            return this.ExecuteCommand("rm -rf " + QuoteArgument(path) + "*");
        }

        public async Task FileCopyBatchAsync(string sourceDirName, string[] sourceFileNames, string destDirName, string[] destFileNames, bool overwrite, bool createDirectory)
        {
            ArgumentException.ThrowIfNullOrEmpty(sourceDirName);
            ArgumentNullException.ThrowIfNull(sourceFileNames);
            ArgumentException.ThrowIfNullOrEmpty(destDirName);
            ArgumentNullException.ThrowIfNull(destFileNames);

            // Names pair up by index, so the two arrays must be the same length.
            if (sourceFileNames.Length != destFileNames.Length)
                throw new ArgumentException("Length of sourceFileNames does not match length of destFileNames.");

            if (sourceFileNames.SequenceEqual(destFileNames))
            {
                // If file names are identical and none are null or empty, then we can use
                // fast path to copy the entire batch of files
                if (!sourceFileNames.Any(string.IsNullOrEmpty))
                {
                    await this.FileCopyBatchFastAsync(sourceDirName, destDirName, sourceFileNames, overwrite, createDirectory)
                        .ConfigureAwait(false);

                    return;
                }
            }

            // The slow path runs when the names differ or one is empty; each pair gets its own cp.
            if (createDirectory)
                await this.CreateDirectoryAsync(destDirName).ConfigureAwait(false);

            for (var i = 0; i < sourceFileNames.Length; i++)
            {
                var source = sourceFileNames[i];
                // Names are checked inside the loop, so pairs before a bad name have already been
                // copied.
                if (string.IsNullOrEmpty(source))
                    throw new ArgumentException("Null or empty source file name was specified.");

                var dest = destFileNames[i];
                if (string.IsNullOrEmpty(dest))
                    throw new ArgumentException("Null or empty destination file name was specified.");

                // Each target's parent is also created, because dest may include subfolders such
                // as "a/b.txt".
                if (createDirectory)
                    await this.CreateDirectoryAsync(PathEx.GetDirectoryName(this.CombinePath(destDirName, dest))).ConfigureAwait(false);

                await this.CopyFileAsync(this.CombinePath(sourceDirName, source), this.CombinePath(destDirName, dest), overwrite).ConfigureAwait(false);
            }
        }
        private async Task FileCopyBatchFastAsync(string sourceDirName, string destDirName, string[] fileNames, bool overwrite, bool createDirectory)
        {
            if (createDirectory)
            {
                // Every folder mkdir -p must create: destDirName plus each file's parent, without
                // duplicates. Example: files "x" and "a/y" under "d" give "d" and "d/a".
                var destDirs = new[] { destDirName }.Concat(
                    fileNames.Select(f => PathEx.GetDirectoryName(this.CombinePath(destDirName, f)))
                ).Distinct();

                await this.ExecuteCommandArgs("mkdir -p", destDirs).ConfigureAwait(false);
            }

            // cd makes the names relative to sourceDirName, and --parents recreates those relative
            // folders under destDirName, so "a/y" lands at destDirName/a/y. -t places the target
            // before the file list so names can be appended.
            var command = $"cd {QuoteArgument(sourceDirName)} && cp --parents -t {QuoteArgument(destDirName)}";
            if (!overwrite)
                command += " -n";

            // Each chunk that ExecuteCommandArgs runs repeats this whole prefix, cd included.
            await this.ExecuteCommandArgs(command, fileNames).ConfigureAwait(false);
        }

        public Task<string?> GetBaseWorkingDirectoryAsync()
        {
            return Task.FromResult<string?>(this.tempPath);
        }

        public async Task CreateZipFileAsync(string sourcePath, string targetFileName)
        {
            ArgumentException.ThrowIfNullOrEmpty(sourcePath);
            ArgumentException.ThrowIfNullOrEmpty(targetFileName);

            // The cd makes archive entries relative to sourcePath, and a relative targetFileName
            // is resolved from there too. -r recurses and -y stores symbolic links as links.
            var command = $"cd {QuoteArgument(sourcePath)} && zip -ry {QuoteArgument(targetFileName)} *";

            var result = await this.session.ExecuteCommandAsync(command).ConfigureAwait(false);
            // Unlike ExecuteCommand, the message is only the stderr lines joined by spaces, with
            // no fallback text.
            if (result.ExitCode != 0)
                throw new IOException(string.Join(" ", result.Error));
        }
        public async Task ExtractZipFileAsync(string sourceFileName, string targetPath, bool overwrite)
        {
            ArgumentException.ThrowIfNullOrEmpty(sourceFileName);
            ArgumentException.ThrowIfNullOrEmpty(targetPath);

            // -o overwrites existing files; -n keeps them.
            var command = $"unzip {(overwrite ? "-o" : "-n")} {QuoteArgument(sourceFileName)} -d {QuoteArgument(targetPath)}";

            var result = await this.session.ExecuteCommandAsync(command).ConfigureAwait(false);
            if (result.ExitCode != 0)
                throw new IOException(string.Join(" ", result.Error));
        }
        public Task ExtractZipFileAsync(string sourceFileName, string targetPath, FileCreationOptions options)
        {
            // Only the Overwrite flag of options is read.
            return this.ExtractZipFileAsync(sourceFileName, targetPath, (options & FileCreationOptions.Overwrite) != 0);
        }

        /// <summary>
        /// Single quotes make the shell take the text literally. Each embedded quote becomes '\'',
        /// which closes the quotes, adds an escaped quote and reopens them. Example: it's becomes
        /// 'it'\''s'.
        /// </summary>
        internal static string QuoteArgument(string arg) => "'" + arg.Replace("'", "'\\''") + "'";

        private async Task ListDirectoryInternalAsync(string path, List<SlimFileSystemInfo> list, bool recursive)
        {
            var entries = await this.session.Sftp.ListDirectoryAsync(path).ConfigureAwait(false);
            foreach (var entry in entries)
            {
                // Only directories and regular files are kept. Other entry types are neither
                // listed nor descended into.
                if (entry.IsDirectory || entry.IsRegularFile)
                    list.Add(Convert(entry));
            }

            // A level's entries are all added before its subfolders are walked, so a folder always
            // precedes its contents.
            if (recursive)
            {
                foreach (var entry in entries)
                {
                    if (entry.IsDirectory)
                        await this.ListDirectoryInternalAsync(entry.FullName, list, true).ConfigureAwait(false);
                }
            }
        }

        private static SlimFileSystemInfo Convert(SftpFileInfo info)
        {
            if (info.IsDirectory)
            {
                return new SlimDirectoryInfo(
                    fullName: info.FullName,
                    lastModified: info.ModifiedTime,
                    fileAttributes: FileAttributes.Directory
                );
            }
            else
            {
                return new SlimFileInfo(
                    fullName: info.FullName,
                    lastModified: info.ModifiedTime,
                    size: info.Size,
                    fileAttributes: FileAttributes.Normal
                );
            }
        }

        /// <summary>
        /// Runs one shell command. A non-zero exit throws IOException with the stderr text, or with
        /// the command and exit code when stderr is blank.
        /// </summary>
        private async Task ExecuteCommand(string command)
        {
            var result = await this.session.ExecuteCommandAsync(command).ConfigureAwait(false);
            if (result.ExitCode != 0)
            {
                var errorString = string.Join(Environment.NewLine, result.Error).Trim();
                if (!string.IsNullOrEmpty(errorString))
                    throw new IOException("Error executing command: " + errorString);
                else
                    throw new IOException($"Error executing command \"{command}\": exit code {result.ExitCode}");
            }
        }

        /// <summary>
        /// Appends each argument, quoted, to the prefix and runs the command once it passes 10000
        /// characters, then starts again from the prefix. For example, "mkdir -p" with "/a" and
        /// "/b" gives "mkdir -p '/a' '/b'". An empty argument list runs nothing.
        /// </summary>
        private async Task ExecuteCommandArgs(string command, IEnumerable<string> args)
        {
            var appended = false;
            var builder = new System.Text.StringBuilder(command);
            foreach (var arg in args)
            {
                builder.Append($" {QuoteArgument(arg)}");
                appended = true;

                // Need to stay well under the channel exec command limit.
                if (builder.Length > 10000)
                {
                    await this.ExecuteCommand(builder.ToString()).ConfigureAwait(false);

                    builder.Clear().Append(command);
                    appended = false;
                }
            }

            // Runs the last partial batch. It is skipped when the final append already triggered a
            // run.
            if (appended)
                await this.ExecuteCommand(builder.ToString()).ConfigureAwait(false);
        }
    }
}
