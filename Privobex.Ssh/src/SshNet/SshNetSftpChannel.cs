/*
 * Adapts an SSH.NET SftpClient to the SftpChannel contract by running each blocking client call
 * and returning completed tasks, except directory listing, which is awaited. Missing-path errors
 * are mapped per operation: directory creation builds missing parents, deletes ignore them, and
 * file-info lookups raise FileNotFoundException. Permissions are applied by writing attributes
 * after the client call, because the client's open and create calls take none. The wrapped client
 * is shared by all operations and disposed only through Close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Privobex.Ssh.SshNet
{
    internal sealed class SshNetSftpChannel : SftpChannel
    {
        private readonly SftpClient client;
        /// <summary>
        /// Single already-completed task returned by every synchronous override, so no new task is
        /// allocated per call.
        /// </summary>
        private readonly Task complete = Task.FromResult<object>(null);

        public SshNetSftpChannel(SftpClient client) =>
            this.client = client;

        public override async Task CreateDirectoryAsync(string path, PosixFileMode mode)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException(nameof(path));
            // Root always exists, and this return ends the parent recursion below.
            if (path == "/")
                return;
            if (client.Exists(path))
                return;

            try
            {
                client.CreateDirectory(path);
            }
            catch (SftpPathNotFoundException)
            {
                // Builds missing ancestors first: for "/a/b/c" with only "/a" present, creation
                // fails, recursion creates "/a/b", then "/a/b/c" is retried.
                await CreateDirectoryAsync(GetParentDirectory(path)).ConfigureAwait(false);
                client.CreateDirectory(path);
            }
        }
        public override Task DeleteDirectoryAsync(string path)
        {
            try
            {
                // A missing directory is ignored, so repeated deletes succeed.
                client.DeleteDirectory(path);
            }
            catch (SftpPathNotFoundException)
            {
            }

            return complete;
        }
        public override Task DeleteFileAsync(string fileName)
        {
            try
            {
                client.DeleteFile(fileName);
            }
            catch (SftpPathNotFoundException)
            {
            }

            return complete;
        }
        public override Task<SftpFileInfo> GetFileInfoAsync(string path)
        {
            try
            {
                return Task.FromResult(new SftpFileInfo(this.client.Get(path)));
            }
            catch (SftpPathNotFoundException)
            {
                // Turns the SSH.NET not-found error into the standard exception callers can catch.
                throw new FileNotFoundException();
            }
        }
        public override async Task<IList<SftpFileInfo>> ListDirectoryAsync(string directoryName)
        {
            // Wraps the client's Begin/End listing pair in a task, so this method truly awaits.
            IEnumerable<SftpFile> files = await Task.Factory.FromAsync(
                this.client.BeginListDirectory(directoryName, null, null),
                this.client.EndListDirectory
            ).ConfigureAwait(false);

            // Drops the self and parent entries so callers see only real children.
            return files
                .Where(f => f.Name != "." && f.Name != "..")
                .Select(f => new SftpFileInfo(f))
                .ToList();
        }
        public override Task<Stream> OpenAsync(string fileName, FileAccess fileAccess, FileMode fileMode, PosixFileMode permissions)
        {
            SftpFileAttributes attributes;
            try
            {
                // Probing first records whether the file already existed; a null result means the
                // open below creates it.
                attributes = this.client.GetAttributes(fileName);
            }
            catch (SftpPathNotFoundException)
            {
                attributes = null;
            }

            //you can't specify permissions when uploading in SSH.NET, so this code hacks them in
            var stream = this.client.Open(fileName, fileMode, fileAccess);
            // Only newly created files get the requested mode; existing files keep their
            // permissions.
            if (attributes == null)
            {
                attributes = this.client.GetAttributes(fileName);
                attributes.SetPermissions((short)permissions.DecimalValue);
                this.client.SetAttributes(fileName, attributes);
            }

            return Task.FromResult<Stream>(stream);
        }

        public override Task RenameAsync(string sourceFileName, string targetFileName, bool overwrite)
        {
            // With overwrite, an existing target is removed before renaming; without it, the
            // rename runs as is.
            if (overwrite && this.client.Exists(targetFileName))
                this.client.Delete(targetFileName);
            this.client.RenameFile(sourceFileName, targetFileName);
            return complete;
        }
        public override Task SetFileInfoAsync(string path, DateTime? modifiedTime, PosixFileMode? mode)
        {
            // When neither value is given, the server is not contacted; otherwise both changes go
            // out in one read-modify-write.
            if (modifiedTime != null || mode != null)
            {
                var attributes = this.client.GetAttributes(path);
                if (modifiedTime != null)
                    attributes.LastWriteTime = modifiedTime.Value;
                if (mode != null)
                    attributes.SetPermissions((short)mode.Value.DecimalValue);

                this.client.SetAttributes(path, attributes);
            }

            return complete;
        }

        internal void Close() => this.client.Dispose();
    }
}
