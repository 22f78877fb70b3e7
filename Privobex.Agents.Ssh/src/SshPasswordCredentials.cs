using System.Security;
using Privobex.Agents.Ssh.Libssh2;

namespace Privobex.Agents.Ssh
{
    /// <summary>
    /// Represents SSH credentials that use the keyboard-interactive authentication method.
    /// </summary>
    public sealed class SshPasswordCredentials : SshCredentials
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SshPasswordCredentials"/> class.
        /// </summary>
        /// <param name="userName">The user name to connect to the remote server.</param>
        /// <param name="password">The password to use for authentication.</param>
        public SshPasswordCredentials(string userName, SecureString password) : base(userName)
        {
            // The given SecureString is kept, not copied, so disposing it breaks later
            // authentication.
            this.Password = password ?? throw new ArgumentNullException(nameof(password));
        }
        public SshPasswordCredentials(string userName, string password) : base(userName)
        {
            ArgumentNullException.ThrowIfNull(password);

            // The string is copied into a read-only SecureString; the plain string stays in
            // memory.
            var secure = new SecureString();
            foreach (char c in password)
                secure.AppendChar(c);
            secure.MakeReadOnly();
            this.Password = secure;
        }

        /// <summary>
        /// Gets the password to use for authentication.
        /// </summary>
        public SecureString Password { get; }

        internal override Task ValidateAsync(Libssh2Session session, CancellationToken cancellationToken)
        {
            return session.ValidateCredentialsAsync(this, cancellationToken);
        }
    }
}
