namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Represents a host address for an SSH connection.
    /// </summary>
    internal sealed class SshHostAddress
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SshHostAddress"/> class.
        /// </summary>
        /// <param name="hostName">The host name of the remote server.</param>
        /// <param name="port">The port number of the remote server.</param>
        /// <param name="hostKeyHash">The hash of the host key of the remote server, or null to disable host key checking.</param>
        public SshHostAddress(string hostName, int port, byte[] hostKeyHash)
        {
            ArgumentException.ThrowIfNullOrWhiteSpace(hostName);
            // The port must be 1 to 65535.
            ArgumentOutOfRangeException.ThrowIfNegativeOrZero(port);
            ArgumentOutOfRangeException.ThrowIfGreaterThan(port, 65535);

            this.HostName = hostName;
            this.Port = port;

            if (hostKeyHash != null)
            {
                // Only 16-byte (MD5) or 20-byte (SHA1) hashes are accepted.
                if (hostKeyHash.Length != 16 && hostKeyHash.Length != 20) // MD5 or SHA1
                    throw new ArgumentException("Host key hash must be either 16 bytes (for MD5) or 20 bytes (for SHA1).");

                this.HostKeyHash = hostKeyHash;
            }
        }

        public SshHostAddress(string hostName, byte[] hostKeyHash) : this(hostName, 22, hostKeyHash)
        {
        }

        /// <summary>
        /// A null hash turns host key checking off.
        /// </summary>
        public SshHostAddress(string hostName, int port) : this(hostName, port, null!)
        {
        }

        public SshHostAddress(string hostName) : this(hostName, 22, null!)
        {
        }

        /// <summary>
        /// Gets the host name of the remote server.
        /// </summary>
        public string HostName { get; }
        /// <summary>
        /// Gets the port number of the remote server.
        /// </summary>
        public int Port { get; }
        /// <summary>
        /// Gets the hash of the published host key of the remote server.
        /// </summary>
        /// <remarks>
        /// This value is optional. If a value is specified, the hash is compared with the current key
        /// to determine whether the connection can be continued.
        /// </remarks>
        public byte[]? HostKeyHash { get; }

        public override string ToString()
        {
            // The default port 22 is left out of the text.
            if (this.Port != 22)
                return $"{this.HostName}:{this.Port}";
            return this.HostName;
        }
    }
}
