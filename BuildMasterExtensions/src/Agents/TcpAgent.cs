/*
 * Agent that connects out to a remote agent at a host name and port, with a persisted AES key used
 * when SSL is not in use. Connections come from the shared connection factory, and the endpoint
 * bundles host, port and key. Nested instances copy the connection settings and add isolation and
 * user details.
 */
using System;
using System.ComponentModel;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Privobex.Agents;
using Privobex.BuildMaster.Extensibility.Agents.Tcp;
using Privobex.BuildMaster.Data.Tables;
using Privobex.Documentation;
using Privobex.Extensibility.Agents;
using Privobex.Serialization;
using Privobex.Web;

namespace Privobex.BuildMaster.Extensibility.Agents
{
    using Servers = Privobex.BuildMaster.Data.Tables.Servers;
    [DisplayName("Privobex Agent")]
    [Description("Connects to an Privobex Agent that is installed and listening on a remote server.")]
    public sealed class TcpAgent : PrivobexAgentBase
    {
        [Persistent]
        [Description("The DNS name or IP address of the remote server.")]
        public string? HostName { get; set; }

        [Persistent]
        [Description("The port of the remote server.")]
        public int Port { get; set;  }

        [Persistent]
        [Description("When set, the agent will only connect when the server is configured to use SSL.")]
        public bool SslRequired { get; set; }
        [Persistent]
        [Description("Specifies the AES encryption key that will be used if SSL is not enabled.")]
        public byte[]? EncryptionKey { get; set; }

        [Persistent]
        public string? InstanceId { get; set; }
        /// <summary>The configuration of the legacy agent this one was converted from, which the revert page restores.</summary>
        [Persistent]
        public string? LegacyConfiguration { get; set; }

        public override RichDescription GetDescription() => this.GetDescription(null);
        public override RichDescription GetDescription(Servers? s)
        {
            System.Version.TryParse(s?.Agent_Version, out var version);
            var v = version?.ToString(1) ?? "??";
            // For example version "6.1.2", host "build01" and port 46000 give "(v6,
            // build01:46000)" in the text.
            return new RichDescription($"Privobex Agent (v{v}, {this.HostName}:{this.Port})");
        }

        /// <summary>
        /// Requires HostName to be set; the null-forgiving operator only silences the compiler.
        /// </summary>
        public AgentEndpoint GetEndpoint() => new(this.HostName!, this.Port, this.EncryptionKey);

        protected override ValueTask<AgentConnection> CreateConnectionAsync(bool connect, CancellationToken cancellationToken)
        {
            return AgentConnectionFactory.CreateConnectionAsync(this, connect, cancellationToken);
        }

        protected override PrivobexAgentBase CreateNestedInstance(bool isolated, string? userName, SecureString? password)
        {
            // Copies host, port, SSL setting and key so the nested agent reaches the same
            // endpoint; InstanceId and LegacyConfiguration stay unset.
            return new TcpAgent()
            {
                HostName = this.HostName,
                Port = this.Port,
                SslRequired = this.SslRequired,
                EncryptionKey = this.EncryptionKey,
                Isolated = isolated,
                UserName = userName,
                Password = password
            };
        }
    }
}
