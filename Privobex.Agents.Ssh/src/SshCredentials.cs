using Privobex.Agents.Ssh.Libssh2;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Contains credentials to authenticate to an SSH server.
    /// </summary>
    public abstract class SshCredentials
    {
        /// <summary>
        /// The constructor is internal, so only credential types in this assembly can exist.
        /// </summary>
        internal SshCredentials(string userName)
        {
            ArgumentException.ThrowIfNullOrEmpty(userName);

            this.UserName = userName;
        }

        /// <summary>
        /// Gets the user name to connect with.
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// Attempts to authenticate with a server.
        /// </summary>
        /// <param name="session">SSH session.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Task object.</returns>
        internal abstract Task ValidateAsync(Libssh2Session session, CancellationToken cancellationToken);
    }
}
