/*
 * Agent type for a listener setup where the remote agent connects inward, identified by an
 * instance id and an encrypted unique id. Its connections come from the shared connection factory,
 * and nested instances copy both ids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Advisories;
using Privobex.Agents;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility.Agents;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Agents.Tcp;
using Servers = Privobex.BuildMaster.Data.Tables.Servers;

[DisplayName("Privobex Listener Agent")]
[Description("Listen for incoming connections from the Privobex Agent installed on a remote server.")]
public sealed class PullTcpAgent : PrivobexAgentBase
{
    [Persistent]
    public string? InstanceId { get; set; }

    /// <summary>
    /// The persistence attribute stores this value in encrypted form.
    /// </summary>
    [Persistent(Encrypted = true)]
    public byte[]? UniqueId { get; set; }

    [Persistent]
    public IEnumerable<string>? AllowedIPAddresses { get; set; }

    public override RichDescription GetDescription() => this.GetDescription(null);
    public override RichDescription GetDescription(Servers? s)
    {
        // If the version is missing or cannot be parsed, version stays null and "??" is shown;
        // "6.1.2" gives "6", since ToString(1) keeps only the major part.
        System.Version.TryParse(s?.Agent_Version, out var version);
        var v = version?.ToString(1) ?? "??";
        return new RichDescription("Privobex Agent (v" + v + ", listener)");
    }

    protected override ValueTask<AgentConnection> CreateConnectionAsync(bool connect, CancellationToken cancellationToken)
    {
        return AgentConnectionFactory.CreateConnectionAsync(this, connect, cancellationToken);
    }

    protected override PrivobexAgentBase CreateNestedInstance(bool isolated, string? userName, System.Security.SecureString? password)
    {
        return new PullTcpAgent()
        {
            InstanceId = this.InstanceId,
            UniqueId = this.UniqueId,
            Isolated = isolated,
            UserName = userName,
            Password = password
        };
    }
}
