namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Provides information about an ssh connection.
    /// </summary>
    public sealed class SshConnectionInfo
    {
        public SshConnectionInfo(string hostName, string tempPath, SshCredentials credentials, TimeSpan? timeout = null, int port = 22)
        {
            // Host name and temp path must be non-empty; the port is not range-checked here,
            // SshHostAddress does that.
            ArgumentException.ThrowIfNullOrEmpty(hostName);
            ArgumentException.ThrowIfNullOrEmpty(tempPath);

            this.HostName = hostName;
            this.TempPath = tempPath;
            this.Timeout = timeout;
            this.Port = port;
            // SshAgentClient.ConnectAsync passes the timeout on as a cancellation of the connect.
            this.Credentials = credentials ?? throw new ArgumentNullException(nameof(credentials));
        }

        /// <summary>
        /// Gets the host name (IP address or domain name) of the remote server.
        /// </summary>
        public string HostName { get; }
        /// <summary>
        /// Gets the temporary path to use on the remote server.
        /// </summary>
        public string TempPath { get; }
        /// <summary>
        /// Gets the timeout for connecting to the server.
        /// </summary>
        public TimeSpan? Timeout { get; }
        /// <summary>
        /// Gets the port to use to connect to the remote server.
        /// </summary>
        public int Port { get; }
        /// <summary>
        /// Gets the credentials used to authenticate with the remote server.
        /// </summary>
        public SshCredentials Credentials { get; }
    }
}
