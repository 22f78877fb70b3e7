using System.ComponentModel;
using System.Security;
using Privobex.Agents;
using Privobex.BuildMaster.Data;
using Privobex.Documentation;
using Privobex.Extensions.Credentials;
using Privobex.Serialization;
using static Privobex.Serialization.Persistence;

namespace Privobex.BuildMaster.Extensibility.Agents.PowerShell;

/// <summary>
/// A BuildMaster Agent that communicates with a server using PowerShell Remoting.
/// </summary>
[DisplayName("PowerShell Agent")]
[Description("A BuildMaster Agent that communicates with a server using PowerShell Remoting.")]
public sealed class PowerShellAgent : ConnectingAgent
{
    /// <summary>
    /// Set only by GetNestedAgent, never persisted, so a reloaded agent always falls back to
    /// CredentialName.
    /// </summary>
    private string? userNameOverride;
    private SecureString? passwordOverride;

    /// <summary>
    /// Gets or sets the PowerShell server name.
    /// </summary>
    [Persistent]
    public string? ServerName { get; set; }

    /// <summary>
    /// Gets or sets the WSMan URL.
    /// </summary>
    [Persistent]
    public string? WSManUrl { get; set; }

    /// <summary>
    /// Gets or sets the agent temporary path.
    /// </summary>
    [Persistent]
    public string? TempPath { get; set; }

    /// <summary>
    /// Gets or sets the PowerShell timeout minutes for the agent.
    /// </summary>
    [Persistent]
    public int TimeoutMinutes { get; set; } = 30;

    /// <summary>
    /// Gets or sets the name of the credential to use for accessing the file system.
    /// </summary>
    [Persistent]
    public string? CredentialName { get; set; }

    public override bool SupportsImpersonation => true;

    public override RichDescription GetDescription()
    {
        return new RichDescription("PowerShell");
    }

    /// <summary>
    /// Overrides win only when both a non-empty user name and a password are present; a user name
    /// alone falls through to the named credential. Returns null when neither source applies.
    /// </summary>
    public UsernamePasswordCredentials? GetCredentials()
    {
        if (!string.IsNullOrEmpty(userNameOverride) && passwordOverride != null)
        {
            return new UsernamePasswordCredentials
            {
                UserName = userNameOverride,
                Password = passwordOverride
            };
        }
        else if (CredentialName != null)
        {
            // A CredentialName that matches no stored credential fails here instead of returning
            // null.
            return Persistence.DeserializeFromPersistedObjectXml<UsernamePasswordCredentials>(DB.Credentials_GetCredentialByName(CredentialName).Configuration_Xml, true);
        }

        return null;
    }
    /// <summary>
    /// Copies every persisted setting so the nested agent reaches the same server, and adds the
    /// supplied user and password as overrides. Passing a null or empty user name, or a null
    /// password, leaves the nested agent using CredentialName.
    /// </summary>
    public override BuildMasterAgent GetNestedAgent(bool isolated, string? userName, SecureString? password)
    {
        return new PowerShellAgent
        {
            ServerName = this.ServerName,
            WSManUrl = this.WSManUrl,
            TempPath = this.TempPath,
            TimeoutMinutes = this.TimeoutMinutes,
            CredentialName = this.CredentialName,
            userNameOverride = userName,
            passwordOverride = password
        };
    }
    /// <summary>
    /// Connection settings, including any overrides, are read from this instance by the factory.
    /// </summary>
    protected override ValueTask<AgentConnection> CreateConnectionAsync(bool connect, CancellationToken cancellationToken)
    {
        return AgentConnectionFactory.CreateConnectionAsync(this, connect, cancellationToken);
    }
}
