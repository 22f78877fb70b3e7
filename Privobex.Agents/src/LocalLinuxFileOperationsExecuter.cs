using System.IO;
using System.Threading.Tasks;
using Privobex.IO;
using Mono.Unix;
using Mono.Unix.Native;

namespace Privobex.Agents
{
    public abstract class LocalLinuxFileOperationsExecuter : LocalFileOperationsExecuter, ILinuxFileOperationsExecuter
    {
        /// <summary>
        /// The mode applies only when the directory is created; an existing directory keeps its
        /// permissions.
        /// </summary>
        public Task CreateDirectoryAsync(string path, int posixFileMode)
        {
            var directory = new UnixDirectoryInfo(path);
            if (!directory.Exists)
                directory.Create((FilePermissions)posixFileMode);

            return Task.CompletedTask;
        }
        public Task<Stream> OpenFileAsync(string path, FileMode fileMode, System.IO.FileAccess fileAccess, int posixFileMode)
        {
            // The POSIX mode takes effect only if the open creates the file.
            var file = new UnixFileInfo(path).Open(fileMode, fileAccess, (FilePermissions)posixFileMode);
            return Task.FromResult<Stream>(file);
        }
        public Task SetFileModeAsync(string path, int posixFileMode)
        {
            // Only the access-permission bits are cast from posixFileMode.
            new Mono.Unix.UnixFileInfo(path).FileAccessPermissions = (FileAccessPermissions)posixFileMode;
            return Task.CompletedTask;
        }
    }
}
