// using Privobex.Agents.Client; (no type of that namespace is in this build)
using Privobex.Agents.Ssh.Libssh2;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Connects to a remote agent over SSH.
    /// </summary>
    /// <remarks>
    /// This type is not thread-safe; sharing instances of this type between threads may cause unexpected failures.
    /// </remarks>
    public sealed class SshAgentClient : IRemoteProcessExecuter, IDisposable, IAsyncDisposable
    {
        private readonly Libssh2Session session;
        private bool disposed;

        private SshAgentClient(Libssh2Session session, string tempPath)
        {
            this.session = session;
            this.TempPath = tempPath;
        }

        /// <summary>
        /// Gets the temporary path on the remote agent.
        /// </summary>
        public string TempPath { get; }

        /// <summary>
        /// Attempts to connect to a remote agent over SSH.
        /// </summary>
        /// <param name="connectionInfo">Information required to connect to the server.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task object.</returns>
        public static async Task<SshAgentClient> ConnectAsync(SshConnectionInfo connectionInfo, CancellationToken cancellationToken = default)
        {
            // The session is opened before the client exists, so a failed connect leaves nothing
            // to dispose.
            ArgumentNullException.ThrowIfNull(connectionInfo);

            // The connection's timeout, when it has one, cancels the connect, handshake and sign-in.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            if (connectionInfo.Timeout.HasValue)
                timeout.CancelAfter(connectionInfo.Timeout.Value);

            var session = await Libssh2Session.ConnectAsync(
                new SshHostAddress(connectionInfo.HostName, connectionInfo.Port),
                connectionInfo.Credentials,
                timeout.Token
            ).ConfigureAwait(false);

            // The client owns the session and closes it on dispose.
            return new SshAgentClient(session, connectionInfo.TempPath);
        }

        /// <summary>
        /// Each call returns a new executer sharing this client's session; it must not outlive the
        /// client.
        /// </summary>
        public ILinuxFileOperationsExecuter GetFileOps()
            => new SshFileOperationsExecuter(this.session, this.TempPath);

        public IRemoteProcess CreateProcess(RemoteProcessStartInfo startInfo)
        {
            ArgumentNullException.ThrowIfNull(startInfo);

            // The process shares the session, so it stops working once this client is disposed.
            return new SshProcess(startInfo, this.session);
        }

        public async Task<string?> GetEnvironmentVariableValueAsync(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException(nameof(name));

            // The name is single-quoted so shell characters in it are not run.
            var output = await this.session.ExecuteCommandAsync("printenv " + SshFileOperationsExecuter.QuoteArgument(name)).ConfigureAwait(false);
            // A missing variable makes printenv exit nonzero, giving null; only the first output
            // line is returned, and an empty value also gives null.
            return output.ExitCode == 0 ? AH.NullIf(output.Output.FirstOrDefault(), string.Empty) : null;
        }

        public async Task<AgentEnvironmentInfo> GetEnvironmentInfoAsync()
        {
            const string LsbReleaseCommand = "lsb_release -a";

            var platform = PrivobexAgentPlatform.Linux;
            var osName = "Linux";

            // The exit code is not checked; if lsb_release is absent, no Description line appears
            // and the name stays "Linux".
            var lsbRelease = await this.session.ExecuteCommandAsync(LsbReleaseCommand).ConfigureAwait(false);
            foreach (var line in lsbRelease.Output)
            {
                if (line.StartsWith("Description:"))
                {
                    // Skips the 12 characters of "Description:" and trims the tab after it.
                    osName = line[12..].Trim();
                    break;
                }
            }

            return new AgentEnvironmentInfo(this.TempPath, platform, osName);
        }

        /// <summary>
        /// Closes the SSH session.
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless.
            if (!this.disposed)
            {
                this.session.Dispose();
                this.disposed = true;
            }
        }

        /// <summary>
        /// Closes the SSH session (async).
        /// </summary>
        /// <returns>
        /// A task that represents the asynchronous dispose operation.
        /// </returns>
        public async ValueTask DisposeAsync()
        {
            if (!this.disposed)
            {
                await this.session.DisposeAsync().ConfigureAwait(false);
                this.disposed = true;
            }
        }
    }
}
