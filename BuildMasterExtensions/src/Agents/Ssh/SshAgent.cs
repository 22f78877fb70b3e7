using System.ComponentModel;
using System.Security;
using Privobex.Agents;
using Privobex.Documentation;
using Privobex.Serialization;

namespace Privobex.BuildMaster.Extensibility.Agents.Ssh;

/// <summary>
/// An agent that manages SSH connections.
/// </summary>
[DisplayName("SSH Agent")]
[Description("A BuildMaster Agent that communicates with a server using SSH.")]
public sealed class SshAgent : ConnectingAgent
{
    /// <summary>
    /// Gets or sets the host name to connect to.
    /// </summary>
    [Persistent]
    public string? AgentHostName { get; set; }
    /// <summary>
    /// Gets or sets the port.
    /// </summary>
    [Persistent]
    public int Port { get; set; }
    /// <summary>
    /// Gets or sets the agent temporary path.
    /// </summary>
    [Persistent]
    public string? AgentTempPath { get; set; }
    /// <summary>
    /// Gets or sets the name of the credential to use for accessing the file system.
    /// </summary>
    [Persistent]
    public string? CredentialName { get; set; }
    /// <summary>
    /// Gets or sets the name of the credential type.
    /// </summary>
    [Persistent]
    public string? CredentialTypeName { get; set; }
    /// <summary>
    /// Gets or sets the SSH user name.
    /// </summary>
    [Persistent]
    public string? UserName { get; set; }
    /// <summary>
    /// Gets or sets the SSH password.
    /// </summary>
    [Persistent(Encrypted = true)]
    public SecureString? Password { get; set; }
    /// <summary>
    /// Gets or sets the private key file.
    /// </summary>
    [Persistent]
    public string? PrivateKeyFile { get; set; }
    /// <summary>
    /// Gets or sets the private key.
    /// </summary>
    [Persistent]
    public string? PrivateKey { get; set; }
    /// <summary>
    /// Gets or sets the private key passphrase.
    /// </summary>
    [Persistent(Encrypted = true)]
    public SecureString? PrivateKeyPassPhrase { get; set; }

    /// <summary>
    /// Builds the label from the host name and port as they stand, so an unset host gives
    /// "Linux/SSH (:0)" rather than an error. A port of 22 on host "build01" reads "Linux/SSH
    /// (build01:22)".
    /// </summary>
    public override RichDescription GetDescription()
    {
        return new RichDescription("Linux/SSH (" + this.AgentHostName + ":" + this.Port.ToString() + ")");
    }

    /// <summary>
    /// The factory receives this agent's persisted host, port and credential settings; the connect
    /// flag is passed through unchanged.
    /// </summary>
    protected override ValueTask<AgentConnection> CreateConnectionAsync(bool connect, CancellationToken cancellationToken)
    {
        return AgentConnectionFactory.CreateConnectionAsync(this, connect, cancellationToken);
    }
}
