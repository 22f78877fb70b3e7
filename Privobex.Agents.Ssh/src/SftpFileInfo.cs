/*
 * A snapshot of one SFTP entry, built from the libssh2 attribute record. It splits the permissions
 * word into file-type flags and a PosixFileMode. It turns the Unix mtime into a UTC DateTime.
 */
using Privobex.Agents.Ssh.Libssh2;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Contains information about a file or directory exposed by an SFTP channel.
    /// </summary>
    internal sealed class SftpFileInfo
    {
        internal SftpFileInfo(string fullName, NativeMethods.SFTP_ATTRIBUTES attrs)
        {
            var perms = (int)attrs.permissions;

            this.FullName = fullName;
            this.Size = attrs.filesize;
            this.Uid = (int)attrs.uid;
            this.Gid = (int)attrs.gid;
            // 0x1FF keeps only the nine rwx bits. The type bits and the setuid, setgid and sticky
            // bits are dropped.
            this.Mode = new PosixFileMode(perms & 0x1FF);
            // The type is compared under the file-type mask. Other types, such as symbolic links,
            // leave both flags false.
            this.IsDirectory = (perms & NativeMethods.LIBSSH2_SFTP_S_IFMT) == NativeMethods.LIBSSH2_SFTP_S_IFDIR;
            this.IsRegularFile = (perms & NativeMethods.LIBSSH2_SFTP_S_IFMT) == NativeMethods.LIBSSH2_SFTP_S_IFREG;
            this.ModifiedTime = FromUnixTime((int)attrs.mtime);
        }

        public string FullName { get; }
        public long Size { get; }
        public int Uid { get; }
        public int Gid { get; }
        public PosixFileMode Mode { get; }
        public bool IsDirectory { get; }
        public bool IsRegularFile { get; }
        public DateTime ModifiedTime { get; }

        public override string ToString() => this.FullName;

        /// <summary>
        /// The int is read as unsigned, so -1 maps to 4294967295 seconds after 1970 rather than one
        /// second before it.
        /// </summary>
        public static DateTime FromUnixTime(int time) => new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
            .AddSeconds(unchecked((uint)time));

        /// <summary>
        /// The inverse of FromUnixTime: whole seconds since 1970, kept as the same 32 bits.
        /// </summary>
        public static int ToUnixTime(DateTime time) => unchecked(
            (int)(uint)time.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds
        );
    }
}
