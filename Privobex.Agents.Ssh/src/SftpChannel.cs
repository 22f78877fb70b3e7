/*
 * Declares the SFTP operations a session offers as abstract methods. Overloads default new files
 * and directories to FromDecimal(755), which is rwxr-xr-x. Two '/'-based path helpers are shared
 * with implementations.
 */
namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Provides SFTP operations for an SSH session.
    /// </summary>
    internal abstract class SftpChannel
    {
        /// <summary>
        /// The internal constructor keeps subclasses inside this assembly.
        /// </summary>
        internal SftpChannel()
        {
        }

        public abstract Task<Stream> OpenAsync(string fileName, FileAccess fileAccess, FileMode fileMode, PosixFileMode permissions);
        public Task<Stream> OpenAsync(string fileName, FileAccess fileAccess, FileMode fileMode)
            => this.OpenAsync(fileName, fileAccess, fileMode, PosixFileMode.FromDecimal(755));

        public abstract Task<IList<SftpFileInfo>> ListDirectoryAsync(string directoryName);
        public abstract Task DeleteFileAsync(string fileName);
        public abstract Task CreateDirectoryAsync(string path, PosixFileMode mode);
        public Task CreateDirectoryAsync(string path)
            => this.CreateDirectoryAsync(path, PosixFileMode.FromDecimal(755));

        public abstract Task DeleteDirectoryAsync(string path);
        public abstract Task RenameAsync(string sourceFileName, string targetFileName, bool overwrite);
        public abstract Task<SftpFileInfo> GetFileInfoAsync(string path);
        public abstract Task SetFileInfoAsync(string path, DateTime? modifiedTime, PosixFileMode? mode);

        /// <summary>
        /// Trailing slashes are ignored, so "/a/b/" gives "/a". Both "/a" and "a" give null, since
        /// they have no '/' after position 0.
        /// </summary>
        protected static string? GetParentDirectory(string path)
        {
            path = path.TrimEnd('/');
            var index = path.LastIndexOf('/');
            return index > 0 ? path[..index] : null;
        }

        /// <summary>
        /// Adds one '/' only when path1 lacks a trailing one: "/a"+"b" and "/a/"+"b" both give
        /// "/a/b". A leading '/' on path2 is kept.
        /// </summary>
        protected static string CombinePath(string path1, string path2)
            => path1.EndsWith('/') ? path1 + path2 : path1 + "/" + path2;
    }
}
