using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents.Ssh.Libssh2;
using Privobex.Serialization;

namespace Privobex.Agents.Ssh;

/// <summary>
/// Contains private key credentials information for an SSH connection.
/// </summary>
public sealed class SshPrivateKeyCredentials : SshCredentials
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SshPrivateKeyCredentials"/> class.
    /// </summary>
    /// <param name="userName">The logon user name.</param>
    /// <param name="privateKey">The private key.</param>
    /// <param name="passphrase">Optional passphrase.</param>
    public SshPrivateKeyCredentials(string userName, byte[] privateKey, SecureString? passphrase = null) : base(userName)
    {
        // A null key is rejected here so ValidateAsync never reaches the session without key data;
        // a null passphrase is allowed and means the key is not encrypted.
        this.PrivateKey = privateKey ?? throw new ArgumentNullException(nameof(privateKey));
        this.Passphrase = passphrase;
    }

    /// <summary>
    /// Gets the private key.
    /// </summary>
    public byte[] PrivateKey { get; }
    /// <summary>
    /// Gets the optional passphrase for the private key data.
    /// </summary>
    public SecureString? Passphrase { get; }

    /// <summary>
    /// Double dispatch: each credential type routes to its own session overload, so the session
    /// needs no type checks.
    /// </summary>
    internal override Task ValidateAsync(Libssh2Session session, CancellationToken cancellationToken)
    {
        return session.ValidateCredentialsAsync(this, cancellationToken);
    }
}
